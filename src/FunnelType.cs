/// <summary>
/// Funnel ids by kind of step.
/// </summary>
public static class FunnelType
{
	/// <summary>
	/// Leaving a popup (as TutorialManualPopup reports it).
	/// </summary>
	public const int Popup = 5;
}
