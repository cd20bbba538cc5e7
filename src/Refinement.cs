using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One product being made in a production slot. Its id is "category_index" (the slot it sits in;
/// finished products of a serial queue move to an index of 100 or more). The timer runs from
/// startTimer; once it is done the product is completed, and collect moves it into the Inventory
/// and out of Refinements, which saves it.
/// </summary>
public class Refinement
{
	/// <summary> Raised for every refinement that completes or is collected (hints listen). </summary>
	public static event Action<Refinement> RefinementCompleted = delegate { };
	public static event Action<Refinement> RefinementCollected = delegate { };

	public event Action<Refinement> onCompleted = delegate { };
	public event Action<Refinement> onCollected = delegate { };

	[Persister.CloudSerialized]
	private int m_ProductId;

	[Persister.CloudSerialized]
	private int m_Quantity;

	[Persister.CloudSerialized]
	private string m_SlotId;

	[Persister.CloudSerialized]
	private PersistentTimer m_Timer = new PersistentTimer();

	private Refinement()
	{
	}

	public int ProductId { get { return m_ProductId; } }

	public int Quantity { get { return m_Quantity; } }

	public string SlotId { get { return m_SlotId; } }

	public PersistentTimer Timer { get { return m_Timer; } }

	/// <summary> The product this one waits for in a serial queue; not saved, the queue sets it again. </summary>
	public Refinement dependsOn { get; set; }

	public bool isCompleted { get { return m_Timer.isCompleted; } }

	[StaticClean]
	public static void StaticClean()
	{
		RefinementCompleted = delegate { };
		RefinementCollected = delegate { };
	}

	/// <summary>
	/// A new, not yet started product of the given quantity in the slot, added to Refinements.
	/// Null for an unknown product or a slot id already in use.
	/// </summary>
	public static Refinement CreateRefinement(int productTypeId, int quantity, string slotId)
	{
		var staticData = ProductStaticData.Get(productTypeId);
		if (null == staticData || 0 >= quantity || string.IsNullOrEmpty(slotId))
		{
			return null;
		}
		if (Refinements.Contents.ContainsKey(slotId))
		{
			Debug.LogWarning("Slot id already in use = " + slotId);
			return null;
		}

		var refinement = new Refinement();
		refinement.m_ProductId = productTypeId;
		refinement.m_Quantity = quantity;
		refinement.m_SlotId = slotId;
		refinement.m_Timer.TotalDuration = staticData.timeSeconds * quantity;
		refinement.m_Timer.SetOnComplete(refinement.HandleTimerCompleted);

		Refinements.Contents[slotId] = refinement;
		Refinements.Save();
		return refinement;
	}

	public static Refinement findBySlotId(string slotId)
	{
		Refinement refinement;
		Refinements.Contents.TryGetValue(slotId, out refinement);
		return refinement;
	}

	/// <summary> The refinements whose slot id is category_N. </summary>
	public static List<Refinement> getAllForCategory(string category)
	{
		return Refinements.Contents.Values.Where(r => GetCategory(r.SlotId) == category).ToList();
	}

	/// <summary> The first id prefix+N, for N from start on (count of them), that no refinement uses; null if all are used. </summary>
	public static string GetFreeSlotId(string prefix, int start, int count)
	{
		for (int i = start; i < start + count; ++i)
		{
			string slotId = prefix + i;
			if (!Refinements.Contents.ContainsKey(slotId))
			{
				return slotId;
			}
		}
		return null;
	}

	private static string GetCategory(string slotId)
	{
		int separator = slotId.LastIndexOf('_');
		return 0 > separator ? slotId : slotId.Substring(0, separator);
	}

	/// <summary> The number after the last '_' of the slot id, -1 if there is none. </summary>
	public int getSlotIdNumber()
	{
		int number;
		int separator = m_SlotId.LastIndexOf('_');
		return int.TryParse(m_SlotId.Substring(separator + 1), out number) ? number : -1;
	}

	public void changeSlotId(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			Debug.LogWarning("No slot id for refinement " + m_SlotId);
			return;
		}

		if (Refinements.Contents.ContainsKey(m_SlotId) && Refinements.Contents[m_SlotId] == this)
		{
			Refinements.Contents.Remove(m_SlotId);
		}
		m_SlotId = id;
		Refinements.Contents[id] = this;
		Refinements.Save();
	}

	/// <summary> Starts the countdown once; a started (or finished) product keeps its timer. </summary>
	public void startTimer()
	{
		if (m_Timer.Started)
		{
			return;
		}

		m_Timer.SetOnComplete(HandleTimerCompleted);
		m_Timer.Start();
		Refinements.Save();
	}

	/// <summary>
	/// Seconds until the product is ready. A product that has not started yet counts its whole
	/// duration; with applySpeedup it also counts the wait for the product it depends on in a serial
	/// queue, i.e. when it is really ready.
	/// </summary>
	public float GetTimeLeft(bool applySpeedup = false)
	{
		if (m_Timer.Started)
		{
			return m_Timer.timeLeft;
		}

		float timeLeft = m_Timer.TotalDuration;
		if (applySpeedup && null != dependsOn)
		{
			timeLeft += dependsOn.GetTimeLeft(true);
		}
		return timeLeft;
	}

	public void collect()
	{
		Collect(false, Vector3.zero, Vector3.one);
	}

	/// <summary> Collects with the product icons flying to the HUD from the world position. </summary>
	public void collect(Vector3 worldPosition, Vector3 iconScale)
	{
		Collect(true, worldPosition, iconScale);
	}

	private void Collect(bool animate, Vector3 worldPosition, Vector3 iconScale)
	{
		if (!isCompleted)
		{
			Debug.LogWarning("Refinement not completed: " + m_SlotId);
			return;
		}

		Inventory.Instance.AddItem(m_ProductId, m_Quantity);
		Refinements.Remove(this);
		if (Refinements.LatestProductionProduct == this)
		{
			Refinements.LatestProductionProduct = null;
		}

		if (animate && null != RewardCollectionEffect.Instance)
		{
			RewardCollectionEffect.Instance.AnimateCollectingProduct(m_ProductId, m_Quantity, worldPosition, iconScale);
		}

		onCollected(this);
		RefinementCollected(this);
	}

	/// <summary> After loading: the completion callback again, and a started timer running again (a finished one completes on the next update). </summary>
	internal void Resume()
	{
		m_Timer.SetOnComplete(HandleTimerCompleted);
		if (m_Timer.Started)
		{
			m_Timer.BeginCountdown(m_Timer.timeLeft);
		}
	}

	private void HandleTimerCompleted(PersistentTimer timer)
	{
		Refinements.Save();
		onCompleted(this);
		RefinementCompleted(this);
	}
}
