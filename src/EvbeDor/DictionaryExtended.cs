/*
 * Typed reads over a dictionary read from JSON (or over serialized data): Get<T> converts the
 * stored value to the type asked for, numbers to any numeric type or enum, lists to arrays, and a
 * dictionary to a class that is built from one. A missing key or null value gives default(T).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace EvbeDor
{
	public class DictionaryExtended
	{
		Dictionary<string, object> m_info;

		public DictionaryExtended(Dictionary<string, object> info)
		{
			m_info = info ?? new Dictionary<string, object>();
		}

		public Dictionary<string, object> GetDictionaryInfo()
		{
			return m_info;
		}

		public T Get<T>(string key)
		{
			object value;
			if (key == null || !m_info.TryGetValue(key, out value) || value == null)
			{
				return default(T);
			}
			return (T)ConvertTo(value, typeof(T));
		}

		static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type.IsArray && value is IList)
			{
				IList list = (IList)value;
				Array array = Array.CreateInstance(type.GetElementType(), list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					array.SetValue(ConvertTo(list[i], type.GetElementType()), i);
				}
				return array;
			}
			if (type.IsEnum)
			{
				return (value is string) ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value));
			}
			if (value is Dictionary<string, object>)
			{
				return Activator.CreateInstance(type, value);
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}

	public class SerializationInfoExtended : DictionaryExtended
	{
		public SerializationInfoExtended(SerializationInfo info) : base(ToDictionary(info))
		{
		}

		static Dictionary<string, object> ToDictionary(SerializationInfo info)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			foreach (SerializationEntry entry in info)
			{
				dict[entry.Name] = entry.Value;
			}
			return dict;
		}
	}
}
