namespace King.Core.Future
{
	/// <summary>
	/// Joins several futures into one.
	/// </summary>
	public static class Combine
	{
		/// <summary>
		/// Resolves once every future has resolved, and rejects with the first error.
		/// </summary>
		public static Future<VoidResult> WhenAsVoidResult(params Future<VoidResult>[] futures)
		{
			var promise = new Promise<VoidResult>();
			int pending = futures.Length;
			if (pending == 0)
			{
				promise.Resolve(null);
				return promise.Future;
			}
			for (int i = 0; i < futures.Length; ++i)
			{
				futures[i].Done += (VoidResult result) =>
				{
					pending--;
					if (pending == 0)
					{
						promise.Resolve(null);
					}
				};
				futures[i].Error += promise.Reject;
			}
			return promise.Future;
		}
	}
}
