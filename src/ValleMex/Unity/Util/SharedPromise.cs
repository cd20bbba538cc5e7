namespace ValleMex.Unity.Util
{
    /// <summary>
    /// A pending request's promise as its container hands it back by id, without its value type:
    /// Resolve takes the value as an object of the type the promise was created with.
    /// </summary>
    public abstract class SharedPromise
    {
        /// <summary>
        /// Time.realtimeSinceStartup after which the container rejects it.
        /// </summary>
        internal float Deadline;

        public abstract void Resolve(object value);

        public abstract void Reject(int code, string message, object data = null);
    }
}
