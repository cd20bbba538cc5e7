/// <summary>
/// Funnel ids of funnel steps shared by several features.
/// </summary>
public static class GameTrackerGenericStages
{
	public const int Stage32_Tap_hint = 32;
}
