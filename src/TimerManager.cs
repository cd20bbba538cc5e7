using System;
using System.Collections.Generic;
using TimeExtensions;

/// <summary>
/// Fires the completion callbacks of started timers once their time is up, from Update, which
/// GameLoop calls each frame while the player's own hotel is loaded. Scale speeds every running
/// timer up (the time-scale cheat).
/// </summary>
public class TimerManager
{
	private static TimerManager s_Instance;

	private readonly List<PersistentTimer> m_Timers = new List<PersistentTimer>();
	private float m_Scale = 1f;
	private double m_LastUpdateTime;

	public static TimerManager Instance
	{
		get
		{
			if (null == s_Instance)
			{
				s_Instance = new TimerManager();
			}
			return s_Instance;
		}
	}

	/// <summary> The real clock the timers run on: DateTime.UtcNow in Unix seconds. </summary>
	public static double Now
	{
		get { return DateTime.UtcNow.ToUnixTime(); }
	}

	[StaticClean]
	public static void StaticClean()
	{
		s_Instance = null;
	}

	internal void Register(PersistentTimer timer)
	{
		if (!m_Timers.Contains(timer))
		{
			m_Timers.Add(timer);
		}
	}

	internal void Unregister(PersistentTimer timer)
	{
		m_Timers.Remove(timer);
	}

	/// <summary> Running timers go this many times as fast as the clock; 1 is normal speed. </summary>
	public void Scale(float scale)
	{
		m_Scale = Math.Max(0f, scale);
	}

	public void Update()
	{
		double now = Now;
		// Callbacks may start, reset or complete timers, so they run over a copy.
		var timers = m_Timers.ToArray();

		if (0 < m_LastUpdateTime && 1f != m_Scale)
		{
			double extraSeconds = (now - m_LastUpdateTime) * (m_Scale - 1f);
			foreach (var timer in timers)
			{
				timer.Advance(extraSeconds);
			}
		}
		m_LastUpdateTime = now;

		foreach (var timer in timers)
		{
			if (timer.isCompleted)
			{
				timer.Complete();
			}
		}
	}
}
