/// <summary>
/// Declares no members of its own, so it behaves exactly like DecoTooltip.
/// </summary>
public class DecoInventoryItemTooltip : DecoTooltip
{
}
