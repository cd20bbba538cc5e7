using System;

/// <summary>
/// One step of a hint or cut scene. Run starts it; Completed reports its end, true to go on to
/// the next step, false to skip the rest of the sequence.
/// </summary>
public interface HintState
{
	event Action<bool> Completed;

	void Run();
}
