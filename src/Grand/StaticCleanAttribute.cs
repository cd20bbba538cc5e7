namespace Grand
{
	/// <summary>
	/// The global StaticCleanAttribute under its Grand name, so GameLoop.StaticCleanAll finds
	/// methods marked with either.
	/// </summary>
	public class StaticCleanAttribute : global::StaticCleanAttribute
	{
	}
}
