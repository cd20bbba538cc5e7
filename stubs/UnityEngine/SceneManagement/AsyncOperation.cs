// Stand-in for UnityEngine.AsyncOperation: a queued scene load or unload, done at the start of the next frame.
// A coroutine that yields it goes on once it is done.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;

		internal AsyncOperation() { }

		public bool isDone => m_Done;
	}
}
