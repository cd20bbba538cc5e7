/*
 * Sends JSON-RPC 2.0 calls to gameServerUrl as POST requests with a bearer token, returning a
 * typed future for each. Each call stores its WWW request and a shared promise under the current
 * requestId, then increments it. Update must be called repeatedly: it resolves or rejects the
 * promises of finished requests and drops them. The callback then parses the text as
 * JsonRpcResult<T> and passes on its result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValleMex.Unity.Util;
using King.Core.Json;

using UnityEngine;
using King.Core.Future;

public static class GameRpc {
	
	private static SharedPromiseContainer requestPromises = new SharedPromiseContainer();
	private static int requestId = 0;
	private static Dictionary<int, WWW> requests = new Dictionary<int, WWW>();
	
	public static string gameServerUrl {
		get;
		set;
	}
	public static string jwt;
	
	public static Future<T> JsonRPC<T>(string method)
	{
		return JsonRPC<T> (method, null);
	}
	
	public static Future<T> JsonRPC<T>(string method, params object[] parameters)
	{
		var promise = new Promise<T>();
		string bodyString;
		if (parameters != null) {
			// For method "ping" with id 0 and no parameters, the body is {"jsonrpc": "2.0", "id":
			// "0", "method": "ping" }; the id is written as a string.
			bodyString = string.Format ("{{\"jsonrpc\": \"2.0\", \"id\": \"{0}\", \"method\": \"{1}\", \"params\": {2} }}", requestId, method, JsonMapper.ToJson (parameters));
		} else {
			bodyString = string.Format ("{{\"jsonrpc\": \"2.0\", \"id\": \"{0}\", \"method\": \"{1}\" }}", requestId, method);
		}
		
		var headers = new Dictionary<string, string>();
		headers.Add ("Content-Type", "application/json");
		headers.Add ("Authorization", "Bearer " + jwt);
		var request = new WWW (gameServerUrl, Encoding.UTF8.GetBytes(bodyString), headers);
		requests[requestId] = request;
		var savedPromise = requestPromises.Create<string>(requestId);
		requestId++;
		
		Future<string> future = savedPromise.Future as Future<string>;
		
		future.Done += json =>
		            {
			if(json == null)
			{				
				promise.Resolve(default(T));
			}
			JsonRpcResult<T> result = JsonMapper.ToObject<JsonRpcResult<T>>(json);
			promise.Resolve(result.result);
		};
		
		future.Error += promise.Reject;
		
		return promise.Future;
	}
	
	private static List<int> m_doneIds = new List<int> ();
	public static void Update()
	{
		m_doneIds.Clear ();
		foreach (var pair in requests)
		{
			if (pair.Value.isDone)
			{
				m_doneIds.Add (pair.Key);
				
				var save = requestPromises.Pop(pair.Key);
				
				if(save == null)
				{
					continue;
				}
				
				// A failed request or an empty or missing body rejects the caller's future.
				if(pair.Value.bytes != null && pair.Value.error == null)
				{
					string json = new string (Encoding.UTF8.GetChars(pair.Value.bytes));
					
					if(json.Length > 0)
					{
						save.Resolve(json);
						continue;
					}
				}
				save.Reject(0, pair.Value.error ?? "Empty response");
			}
		}
		
		// Removal waits until after the loop because changing a Dictionary while enumerating it
		// throws.
		foreach(var key in m_doneIds)
		{
			requests.Remove(key);
		}
	}
}
