namespace King.Core.Future
{
	using System;
	using UnityEngine;

	/// <summary>
	/// The read side of a Promise: settles once, either Done with a value or Error with a code,
	/// a message and optional data. A handler added after it has settled runs at once with the
	/// settled result.
	/// </summary>
	public class Future<T>
	{
		private enum State
		{
			Pending,
			Resolved,
			Rejected
		}

		private State m_State = State.Pending;
		private T m_Value;
		private int m_ErrorCode;
		private string m_ErrorMessage;
		private object m_ErrorData;

		private Action<T> m_Done;
		private Action<int, string, object> m_Error;

		public event Action<T> Done
		{
			add
			{
				if (m_State == State.Resolved)
				{
					value(m_Value);
				}
				else if (m_State == State.Pending)
				{
					m_Done += value;
				}
			}
			remove
			{
				m_Done -= value;
			}
		}

		public event Action<int, string, object> Error
		{
			add
			{
				if (m_State == State.Rejected)
				{
					value(m_ErrorCode, m_ErrorMessage, m_ErrorData);
				}
				else if (m_State == State.Pending)
				{
					m_Error += value;
				}
			}
			remove
			{
				m_Error -= value;
			}
		}

		public void DefaultErrorHandler(int code, string message, object data)
		{
			Debug.LogError(string.Format("Future<{0}> failed [{1}]: {2}", typeof(T).Name, code, message));
		}

		internal bool Resolve(T value)
		{
			if (m_State != State.Pending)
			{
				return false;
			}
			m_State = State.Resolved;
			m_Value = value;
			var handlers = m_Done;
			m_Done = null;
			m_Error = null;
			if (handlers != null)
			{
				handlers(value);
			}
			return true;
		}

		internal bool Reject(int code, string message, object data)
		{
			if (m_State != State.Pending)
			{
				return false;
			}
			m_State = State.Rejected;
			m_ErrorCode = code;
			m_ErrorMessage = message;
			m_ErrorData = data;
			var handlers = m_Error;
			m_Done = null;
			m_Error = null;
			if (handlers != null)
			{
				handlers(code, message, data);
			}
			return true;
		}
	}
}
