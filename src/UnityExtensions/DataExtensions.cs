/*
 * Reading the game's CSV tables (localized texts, sound map, anchor points) and finding the first
 * match in a collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;

namespace UnityExtensions
{
	public static class DataExtensions
	{
		/// <summary>
		/// Splits CSV text into rows of cells. A quoted cell may hold commas, line breaks and
		/// doubled quotes; blank lines are skipped.
		/// </summary>
		public static List<List<string>> Parse(this string csv)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder cell = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i <= csv.Length; i++)
			{
				char c = (i < csv.Length) ? csv[i] : '\n';
				if (quoted)
				{
					if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { cell.Append('"'); i++; }
					else if (c == '"') quoted = false;
					else cell.Append(c);
				}
				else if (c == '"') quoted = true;
				else if (c == ',') { row.Add(cell.ToString()); cell.Length = 0; }
				else if (c == '\n')
				{
					row.Add(cell.ToString());
					cell.Length = 0;
					if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
					row = new List<string>();
				}
				else if (c != '\r') cell.Append(c);
			}
			return rows;
		}

		/// <summary>
		/// One JSON object for each row after the header row, made of the cells from firstColumn
		/// on, named by the header row.
		/// </summary>
		public static List<string> GetJsonFromTable(this List<List<string>> table, int firstColumn)
		{
			List<string> result = new List<string>();
			for (int r = 1; r < table.Count; r++)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				for (int c = firstColumn; c < table[0].Count && c < table[r].Count; c++)
				{
					item[table[0][c].Trim()] = table[r][c].Trim();
				}
				result.Add(JsonWriter.Serialize(item));
			}
			return result;
		}

		public static bool TryGetFirst<T>(this IEnumerable<T> source, Func<T, bool> match, out T first)
		{
			foreach (T item in source)
			{
				if (match(item))
				{
					first = item;
					return true;
				}
			}
			first = default(T);
			return false;
		}
	}
}
