namespace King.Core.Json
{
	using System.Reflection;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Converts objects to and from JSON text (Json.NET underneath). Members named by a
	/// JsonNameAttribute use that name in the text.
	/// </summary>
	public static class JsonMapper
	{
		private class JsonNameContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				var jsonName = member.GetCustomAttribute<JsonNameAttribute>();
				if (jsonName != null)
				{
					property.PropertyName = jsonName.Name;
				}
				return property;
			}
		}

		private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonNameContractResolver()
		};

		public static string ToJson(object obj)
		{
			return JsonConvert.SerializeObject(obj, s_Settings);
		}

		/// <summary>
		/// Throws JsonException on text that is not JSON of that shape.
		/// </summary>
		public static T ToObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, s_Settings);
		}
	}
}
