using System.Collections.Generic;

/// <summary>
/// Every product in production or waiting to be collected, by slot id; saved as one file with the
/// player's data.
/// </summary>
public static class Refinements
{
	private static readonly string REFINEMENTS_FILE_NAME = "Refinements";

	private static Dictionary<string, Refinement> s_Contents = new Dictionary<string, Refinement>();

	public static Dictionary<string, Refinement> Contents
	{
		get { return s_Contents; }
	}

	/// <summary> The product that finishes last (the production notification's time). </summary>
	public static Refinement LatestProductionProduct { get; set; }

	[StaticClean]
	public static void StaticClean()
	{
		s_Contents = new Dictionary<string, Refinement>();
		LatestProductionProduct = null;
	}

	/// <summary> Replaces the contents with the saved ones and sets their timers running again. </summary>
	public static void Load()
	{
		var contents = new Dictionary<string, Refinement>();
		Persister.Load(REFINEMENTS_FILE_NAME, contents);
		s_Contents = contents;

		LatestProductionProduct = null;
		foreach (var refinement in s_Contents.Values)
		{
			refinement.Resume();
			if (null == LatestProductionProduct || LatestProductionProduct.GetTimeLeft() < refinement.GetTimeLeft())
			{
				LatestProductionProduct = refinement;
			}
		}
	}

	public static void Save()
	{
		PlayerDataManager.instance.Save(REFINEMENTS_FILE_NAME, s_Contents);
	}

	internal static void Remove(Refinement refinement)
	{
		Refinement stored;
		if (s_Contents.TryGetValue(refinement.SlotId, out stored) && stored == refinement)
		{
			s_Contents.Remove(refinement.SlotId);
		}
		Save();
	}
}
