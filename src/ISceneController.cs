using System;

/// <summary>
/// The controller of a loaded scene that GameInit starts: it reports its loading progress
/// (1 when done) while it initializes.
/// </summary>
public interface ISceneController
{
	event Action<ISceneController, string, float> OnInitializeProgress;

	void Initialize();
}
