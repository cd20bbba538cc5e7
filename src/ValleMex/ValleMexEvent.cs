/*
 * Pairs an event type with a raw pointer to the event's unmanaged payload.
 */
namespace ValleMex
{
	using System;

	public class ValleMexEvent
	{
		public EventType Type;
		public IntPtr Data;
	}
}
