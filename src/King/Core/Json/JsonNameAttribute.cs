namespace King.Core.Json
{
	using System;

	/// <summary>
	/// The name a field or property has in JSON, used by JsonMapper both ways.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonNameAttribute : Attribute
	{
		public readonly string Name;

		public JsonNameAttribute(string name)
		{
			this.Name = name;
		}
	}
}
