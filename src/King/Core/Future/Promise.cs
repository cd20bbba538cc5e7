namespace King.Core.Future
{
	/// <summary>
	/// The write side of a Future. Only the first Resolve or Reject counts; later ones are ignored.
	/// </summary>
	public class Promise<T>
	{
		private readonly Future<T> m_Future = new Future<T>();

		public Future<T> Future { get { return m_Future; } }

		/// <summary>
		/// A new promise already resolved with the default value.
		/// </summary>
		public static Promise<T> Resolved
		{
			get
			{
				var promise = new Promise<T>();
				promise.Resolve(default(T));
				return promise;
			}
		}

		/// <summary>
		/// A new promise already rejected.
		/// </summary>
		public static Promise<T> Rejected
		{
			get
			{
				var promise = new Promise<T>();
				promise.Reject(0, "Rejected");
				return promise;
			}
		}

		public void Resolve(T value)
		{
			m_Future.Resolve(value);
		}

		public void Reject(int code, string message, object data = null)
		{
			m_Future.Reject(code, message, data);
		}
	}
}
