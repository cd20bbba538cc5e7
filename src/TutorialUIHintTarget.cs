using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Marks a UI control (or a world object) the tutorial hand pointer can point at, found by
/// targetName.
/// </summary>
public class TutorialUIHintTarget : MonoBehaviour
{
	public string targetName;

	/// <summary>
	/// The targets of that name among the active objects.
	/// </summary>
	public static IEnumerable<TutorialUIHintTarget> GetTargetsWithName(string name)
	{
		return FindObjectsOfType<TutorialUIHintTarget>().Where(x => x.targetName == name);
	}
}
