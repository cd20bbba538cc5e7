/*
 * Response shape that GameRpc deserializes to read result.
 */
using UnityEngine;
using King.Core.Json;
using King.Config;


#region RESPONSES

public class JsonRpcResult<T> {
	public string jsonrpc;
	public string id;
	public T result;
}

#endregion
