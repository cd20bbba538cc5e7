namespace King.Core.Future
{
	/// <summary>
	/// The value of a future that carries no result; futures of it resolve with null.
	/// </summary>
	public class VoidResult
	{
	}
}
