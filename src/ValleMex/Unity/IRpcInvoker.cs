namespace ValleMex.Unity
{
    using King.Core.Future;

    /// <summary>
    /// Calls a remote JSON-RPC method with positional parameters.
    /// </summary>
    public interface IRpcInvoker
    {
        Future<T> Invoke<T>(string method, params object[] parameters);
    }
}
