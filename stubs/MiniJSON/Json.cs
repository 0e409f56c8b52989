/*
 * Stands in for Facebook.MiniJSON.Json (the Facebook SDK's copy of MiniJSON): Deserialize reads
 * JSON text through Newtonsoft.Json into Dictionary<string, object>, List<object>, long, double,
 * string, bool or null, as MiniJSON does; null or malformed text gives null.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				{
					return reader.Read() ? ReadValue(reader) : null;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ReadValue(JsonTextReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndObject)
					{
						string key = (string)reader.Value;
						reader.Read();
						dict[key] = ReadValue(reader);
					}
					return dict;
				case JsonToken.StartArray:
					List<object> list = new List<object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndArray)
					{
						list.Add(ReadValue(reader));
					}
					return list;
				case JsonToken.Integer:
					return reader.Value is long ? reader.Value : System.Convert.ToDouble(reader.Value);
				default:
					return reader.Value;
			}
		}
	}
}
