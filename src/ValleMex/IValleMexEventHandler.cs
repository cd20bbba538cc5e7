namespace ValleMex
{
	/// <summary>
	/// Receives every event polled from the native library, and handles the types it knows.
	/// </summary>
	public interface IValleMexEventHandler
	{
		void ProcessEvent(ValleMexEvent e);
	}
}
