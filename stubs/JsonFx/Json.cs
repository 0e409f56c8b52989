/*
 * Stands in for the JsonFx.Json 1.x static API (JsonReader.Deserialize<T>, JsonWriter.Serialize),
 * handing on to Newtonsoft.Json with JsonFx 1.x's rules:
 * - untyped values (object, Dictionary<string, object>, object[]) come back as Dictionary<string,
 *   object> for objects, object[] for arrays (int[] when all are whole numbers), int (long when it
 *   does not fit, double when the number has a fraction or exponent), string, bool or null;
 * - typed reads fill public fields and settable properties, enums from names or numbers, and a
 *   null leaves the member as it was; read-only properties are neither read nor written;
 * - enums are written as their names, floats and doubles in their shortest form ("2", not "2.0");
 * - null or empty text reads as default(T); bad JSON throws InvalidOperationException (a
 *   SystemException, as JsonFx's own exceptions were).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return default(T);
			}
			try
			{
				return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.Read);
			}
			catch (JsonException e)
			{
				throw new InvalidOperationException(e.Message, e);
			}
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonFxSettings.Write);
		}
	}

	internal static class JsonFxSettings
	{
		static readonly IContractResolver s_resolver = new MemberResolver { IgnoreSerializableInterface = true, IgnoreSerializableAttribute = true };

		internal static readonly JsonSerializerSettings Read = new JsonSerializerSettings
		{
			ContractResolver = s_resolver,
			DateParseHandling = DateParseHandling.None,
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			NullValueHandling = NullValueHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Converters = { new PlainValueConverter() }
		};

		internal static readonly JsonSerializerSettings Write = new JsonSerializerSettings
		{
			ContractResolver = s_resolver,
			Converters = { new StringEnumConverter(), new ShortNumberConverter() }
		};

		/// <summary>
		/// Public fields and properties with a public setter, as JsonFx 1.x took them.
		/// </summary>
		sealed class MemberResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				PropertyInfo info = member as PropertyInfo;
				if (info != null && info.GetSetMethod() == null)
				{
					property.Ignored = true;
				}
				return property;
			}
		}

		/// <summary>
		/// Reads a value of declared type object as plain dictionaries, arrays and numbers.
		/// </summary>
		sealed class PlainValueConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return ReadValue(reader);
			}

			static object ReadValue(Newtonsoft.Json.JsonReader reader)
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
						// an array of whole numbers comes back as int[] (GamePlayer reads its formations so)
						if (list.Count > 0 && list.TrueForAll((o) => o is int))
						{
							return list.ConvertAll((o) => (int)o).ToArray();
						}
						return list.ToArray();
					case JsonToken.Integer:
						if (reader.Value is long)
						{
							long number = (long)reader.Value;
							return (number >= int.MinValue && number <= int.MaxValue) ? (object)(int)number : number;
						}
						return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
					default:
						return reader.Value;
				}
			}
		}

		/// <summary>
		/// Writes floats and doubles as "R" text, and NaN or infinity as null.
		/// </summary>
		sealed class ShortNumberConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(double) || objectType == typeof(float);
			}

			public override bool CanRead
			{
				get { return false; }
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(number) || double.IsInfinity(number))
				{
					writer.WriteNull();
				}
				else
				{
					writer.WriteRawValue(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
				}
			}
		}
	}
}
