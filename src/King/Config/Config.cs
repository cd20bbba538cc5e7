namespace King.Config
{
	/// <summary>
	/// Named by an alias in GameLoop; holds nothing.
	/// </summary>
	public class Config
	{
	}
}
