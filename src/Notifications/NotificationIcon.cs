namespace Notifications
{
	/// <summary>
	/// Small icons the Android notification plugin ships; the lower-cased name names the drawable
	/// ("anp_" + name).
	/// </summary>
	public enum NotificationIcon
	{
		Event,
	}
}
