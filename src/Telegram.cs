/*
 * Holds a serializable message record whose expiry comes from a timer unless it is flagged never
 * to expire, and formats its stay duration as hours and minutes.
 */
using UnityEngine;
using System;
[Serializable]
public class Telegram
{
	public uint uniqueId;
	public int senderId;
	public PersistentTimer expiration;
	public int stayDuration;
	public int starRequirements;
	public bool willNeverExpire;
	public bool indefiniteStayDuration;
	
	public int contractReward;

	public Telegram ()
	{

	}

	public bool IsExpired ()
	{
		if (willNeverExpire) {
			return false;
		}
		// Counts as expired once the timer reaches zero or goes below it.
		return (0 >= expiration.timeLeft);
	}

	public string GetStayDurationString ()
	{
		if (willNeverExpire) {
			return "-";
		}
		// stayDuration is treated as seconds, so 5400 gives 1 hour and 1800 seconds left, which is
		// 30 minutes, "1h 30m ".
		int hours = Mathf.FloorToInt (stayDuration / (60f * 60f));
		int minutes = Mathf.FloorToInt ((stayDuration % (60f * 60f)) / 60f);
		string sd = hours + "h " + minutes + "m ";
		return sd;
	}

	public override string ToString ()
	{
		return string.Format ("[Telegram: senderId={0}, expiration={1}, stayDuration={2}, starRequirements={3}, willNeverExpire={4}, indefiniteStayDuration={5}, contractReward={6}]", senderId, expiration, stayDuration, starRequirements, willNeverExpire, indefiniteStayDuration, contractReward);
	}
}
