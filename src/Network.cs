/*
 * Keeps a small startup state for the version step, and calls GameRpc.Update every time its own
 * Update runs, whatever the state.
 */
using UnityEngine;
using King.Core;
using King.Core.Http;
using KingApp;

public static class Network
{
	#region private

	enum Status
	{
		UNDEFINED = 0,
		SOCIAL_GRAPH_CONNECT_COMPLETED,
		VERSION_REQUESTED,
		VERSION_RESPONDED,
	}

	static Status s_networkState = Status.UNDEFINED;
		#endregion

	#region public methods

	public static void SocialGraphConnectionCompleted()
	{
		s_networkState = Status.SOCIAL_GRAPH_CONNECT_COMPLETED;
	}
	public static void Update()
	{
		switch (s_networkState)
		{
			case Status.UNDEFINED:
				//do nothing, wait
				break;
			// Moves to VERSION_REQUESTED on the next Update after SocialGraphConnectionCompleted;
			// Update leaves the later states unchanged.
			case Status.SOCIAL_GRAPH_CONNECT_COMPLETED:
				s_networkState = Status.VERSION_REQUESTED;
				break;
		}
		GameRpc.Update();
	}
	#endregion

	#region private methods

	static void OnVersionResponseError(int code, string message, object data)
	{
		// Any error on the version response still moves the state to VERSION_RESPONDED.
		s_networkState = Status.VERSION_RESPONDED;
	}
	
	#endregion
}
