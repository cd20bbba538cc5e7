/// <summary>
/// Tooltip held on a guest book deco; DecoTooltip shows locked and still-mystery decos under the
/// guest book's locked name.
/// </summary>
public class GuestBookDecoTooltip : DecoTooltip
{
}
