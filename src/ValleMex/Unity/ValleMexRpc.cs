/*
 * Sends JSON-RPC calls through the native layer and turns their completion events into typed
 * futures. Invoke serializes the parameters and keeps a string promise under the returned request
 * id. It then chains a typed promise onto that string promise. ProcessEvent settles the string
 * promise when JsonRpcInvokeCompleted arrives, and the chained handler maps the JSON response to
 * T.
 */
using System;
using King.Core.Future;
using King.Core.Json;
using ValleMex;
using ValleMex.Unity.Util;

namespace ValleMex.Unity
{
    public class ValleMexRpc : IValleMexEventHandler, IRpcInvoker
    {
        private SharedPromiseContainer requestPromises = new SharedPromiseContainer();

        public ValleMexRpc() { }

        /// <summary>
        /// A null response resolves with default(T), such as null for a class or 0 for int. A
        /// response that cannot be mapped rejects with code 10000 and the mapper's message. Errors
        /// from the string promise pass straight through with their own code and message.
        /// </summary>
        public Future<T> Invoke<T>(string method, params object[] parameters)
        {
            var promise = new Promise<T>();
            string jsonParameters = JsonMapper.ToJson(parameters);
            var requestId = ValleMex.JsonRpcInvoke(method, jsonParameters);
            var sharedPromise = requestPromises.Create<string>(requestId);
            Future<string> responseFuture = sharedPromise.Future;
            responseFuture.Done += (string json) =>
            {
                if(json == null)
                {
                    promise.Resolve(default(T));
                    return;
                }
                T result;
                try
                {
                    result = JsonMapper.ToObject<T>(json);
                }
                catch (Exception ex)
                {
                    promise.Reject((int)RpcErrorCode.Error, "Rpc: Could not map response: " + ex.Message);
                    return;
                }
                promise.Resolve(result);
            };
            responseFuture.Error += promise.Reject;
            return promise.Future;
        }

        void IValleMexEventHandler.ProcessEvent(ValleMexEvent e)
        {
            if(e.Data == IntPtr.Zero)
            {
                return;
            }

            switch (e.Type)
            {
                case EventType.JsonRpcInvokeCompleted:
                    var result = e.Data.As<JsonRpcInvokeCompletedEvent>().Value;
                    var pendingRequest = requestPromises.Pop(result.RequestId);
                    if(pendingRequest == null)
                    {
                        // Rogue message that we don't know about
                        break;
                    }
                    // A response with this error message is rejected with its own error code,
                    // whatever Result the event carries.
                    if (result.JsonRpcErrorMessage == "Method not found")
                    {
                        pendingRequest.Reject(result.JsonRpcErrorCode, result.JsonRpcErrorMessage);
                    }
                    else
                    {
                        switch (result.Result)
                        {
                            case JsonRpcResult.Ok:
                                pendingRequest.Resolve(result.ResponseData);
                                break;
                            case JsonRpcResult.RpcError:
                                pendingRequest.Reject(result.JsonRpcErrorCode, result.JsonRpcErrorMessage);
                                break;
                            case JsonRpcResult.Error:
                                pendingRequest.Reject((int)RpcErrorCode.Error, "Rpc: Unknown error");
                                break;
                            case JsonRpcResult.TimedOut:
                                pendingRequest.Reject((int)RpcErrorCode.Timeout, "Rpc: Request timed out");
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Codes for failures this class reports itself, as opposed to codes passed through from
        /// the JSON-RPC response.
        /// </summary>
        public enum RpcErrorCode
        {
            Error   = 10000,
            Timeout = 15000
        }
    }
}
