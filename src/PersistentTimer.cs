using System;
using UnityEngine;

/// <summary>
/// A countdown on the real clock (DateTime.UtcNow as Unix seconds), so it keeps running while the
/// game is closed: a running timer stores its completion time, a paused one the seconds it had
/// left. The completion callback is not saved; TimerManager.Update calls it once the time is up.
/// </summary>
public class PersistentTimer
{
	[Persister.CloudSerialized]
	public string id;

	[Persister.CloudSerialized]
	private float m_TotalDuration;

	/// <summary> Unix time (seconds) at which a running timer ends. </summary>
	[Persister.CloudSerialized]
	private double m_CompletionTime;

	[Persister.CloudSerialized]
	private bool m_Started;

	[Persister.CloudSerialized]
	private bool m_Paused;

	[Persister.CloudSerialized]
	private float m_PausedTimeLeft;

	[Persister.CloudSerialized]
	private bool m_Completed;

	private Action<PersistentTimer> m_OnComplete;

	public float TotalDuration
	{
		get { return m_TotalDuration; }
		set { m_TotalDuration = value; }
	}

	/// <summary> Seconds left; 0 when not started, completed or run out. </summary>
	public float timeLeft
	{
		get
		{
			if (!m_Started || m_Completed)
			{
				return 0f;
			}
			if (m_Paused)
			{
				return m_PausedTimeLeft;
			}
			return GetTimeLeft(m_CompletionTime);
		}
	}

	public bool Started { get { return m_Started; } }

	/// <summary> Completed, or started, not paused and run out. </summary>
	public bool isCompleted
	{
		get { return m_Completed || (m_Started && !m_Paused && Now >= m_CompletionTime); }
	}

	public bool isRunning
	{
		get { return m_Started && !m_Paused && !isCompleted; }
	}

	/// <summary> Pausing freezes the time left; resuming counts it down again from now. </summary>
	public bool Paused
	{
		get { return m_Paused; }
		set
		{
			if (value == m_Paused)
			{
				return;
			}
			if (value)
			{
				m_PausedTimeLeft = timeLeft;
				m_Paused = true;
				return;
			}
			m_Paused = false;
			if (m_Started && !m_Completed)
			{
				m_CompletionTime = Now + m_PausedTimeLeft;
				TimerManager.Instance.Register(this);
			}
		}
	}

	/// <summary> Elapsed fraction of TotalDuration, 0 before the start and 1 once done. </summary>
	public float Progress
	{
		get
		{
			if (!m_Started)
			{
				return 0f;
			}
			if (isCompleted || m_TotalDuration <= 0f)
			{
				return 1f;
			}
			return Mathf.Clamp01(1f - timeLeft / m_TotalDuration);
		}
	}

	public int Hours { get { return SecondsLeft / 3600; } }

	public int Minutes { get { return SecondsLeft % 3600 / 60; } }

	public int Seconds { get { return SecondsLeft % 60; } }

	/// <summary> Premium currency to finish now, from the shop_time_to_pc table; 0 while speed-ups are free. </summary>
	public int SpeedupCost
	{
		get
		{
			if (ProgressionModel.Instance.freeSpeedup)
			{
				return 0;
			}
			return GameConfig.Instance.ConvertTimeSecondsToPremiumCurrency(SecondsLeft);
		}
	}

	/// <summary> Unix time of completion while running, else 0. </summary>
	public double completionTimeIfRunning
	{
		get { return isRunning ? m_CompletionTime : 0; }
	}

	/// <summary> Seconds from now until a saved completion time, 0 if it has passed. </summary>
	public static float GetTimeLeft(double completionTime)
	{
		return Mathf.Max(0f, (float)(completionTime - Now));
	}

	public void SetOnComplete(Action<PersistentTimer> onComplete)
	{
		m_OnComplete = onComplete;
	}

	/// <summary>
	/// Runs from now for the given seconds. TotalDuration keeps a longer value set beforehand (a
	/// resumed countdown); after a finished countdown it becomes the new length.
	/// </summary>
	public void BeginCountdown(float seconds)
	{
		if (isCompleted || m_TotalDuration < seconds)
		{
			m_TotalDuration = seconds;
		}
		m_Started = true;
		m_Paused = false;
		m_Completed = false;
		m_CompletionTime = Now + seconds;
		TimerManager.Instance.Register(this);
	}

	/// <summary> Starts a prepared timer for its TotalDuration. </summary>
	public void Start()
	{
		BeginCountdown(m_TotalDuration);
	}

	/// <summary> Finishes now and calls the completion callback, once. </summary>
	public void Complete()
	{
		if (m_Completed)
		{
			return;
		}
		m_Started = true;
		m_Paused = false;
		m_Completed = true;
		TimerManager.Instance.Unregister(this);
		if (null != m_OnComplete)
		{
			m_OnComplete(this);
		}
	}

	/// <summary> Back to a fresh, unstarted timer; the callback is kept. </summary>
	public void Reset()
	{
		m_TotalDuration = 0f;
		m_CompletionTime = 0;
		m_Started = false;
		m_Paused = false;
		m_PausedTimeLeft = 0f;
		m_Completed = false;
		TimerManager.Instance.Unregister(this);
	}

	/// <summary> Moves a running countdown's end closer by the given seconds (TimerManager's time scale). </summary>
	internal void Advance(double seconds)
	{
		if (isRunning)
		{
			m_CompletionTime -= seconds;
		}
	}

	private int SecondsLeft
	{
		get { return Mathf.CeilToInt(timeLeft); }
	}

	private static double Now
	{
		get { return TimerManager.Now; }
	}

	public override string ToString()
	{
		return string.Format("[PersistentTimer: id={0}, timeLeft={1}, started={2}, paused={3}, completed={4}]", id, timeLeft, m_Started, m_Paused, m_Completed);
	}
}
