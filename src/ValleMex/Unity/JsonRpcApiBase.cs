/*
 * Base for JSON-RPC API wrappers; subclasses call Invoke, which forwards the method name and
 * arguments to RpcInvoker, so RpcInvoker must be set before the first call.
 */
namespace ValleMex.Unity
{
    using King.Core.Job;
    using King.Core.Future;

    public abstract class JsonRpcApiBase
    {
        protected JsonRpcApiBase()
        {
        }

        internal IRpcInvoker RpcInvoker
        {
            get;
            set;
        }

        protected Future<T> Invoke<T>(string method, params object[] parameters)
        {
            return RpcInvoker.Invoke<T>(method, parameters);
        }
    }
}
