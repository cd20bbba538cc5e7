/*
 * Wraps a typed Promise so that a container can settle it through the untyped SharedPromise base
 * while callers keep the typed Future.
 */
namespace ValleMex.Unity.Util
{
    using King.Core.Future;

    public class SharedPromise<T> : SharedPromise
    {
        private readonly Promise<T> m_Promise = new Promise<T>();

        public Future<T> Future { get { return m_Promise.Future; } }

        /// <summary>
        /// null resolves with default(T).
        /// </summary>
        public override void Resolve(object value)
        {
            // A value of any other type throws InvalidCastException at this cast.
            m_Promise.Resolve(value == null ? default(T) : (T)value);
        }

        public override void Reject(int code, string message, object data = null)
        {
            m_Promise.Reject(code, message, data);
        }
    }
}
