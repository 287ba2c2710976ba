using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using System.Collections.Generic;

public class CSVReader : MonoBehaviour
{
	public CSVReader ()
	{
	}

	public static void DebugOutputGrid (string[,] grid)
	{
		string textOutput = string.Empty;
		int num = 0;
		while (num < grid.GetUpperBound(1)) {
			int num2 = 0;
			while (num2 < grid.GetUpperBound(0)) {
				textOutput += grid [num2, num];
				textOutput += "|";
				num2++;
			}
			textOutput += "\n";
			num++;
		}
	}

	/// <summary>
	/// Builds the song catalogue keyed by path. Columns are found by header text in the first row,
	/// so their order in the file does not matter; a header that is missing leaves its index at -1,
	/// which no column matches.
	/// </summary>
	public static Dictionary<string, Item> GetConfig (string csvText)
	{
		string[,] array = SplitCsvGrid (csvText ?? string.Empty, true);
		Dictionary<string, Item> dictionary = new Dictionary<string, Item>();
		if(!string.IsNullOrEmpty(csvText))
		{
			int num = -1;
			int num2 = -1;
			int num3 = -1;
			int num4 = -1;
			int num5 = -1;
			int num6 = -1;
			int num7 = -1;
			int num8 = -1;
			int num9 = 0;
			// GetUpperBound returns the last index, and the grid has one spare column, so stopping
			// before it still covers every real column.
			while (num9 < array.GetUpperBound(0))
			{
				string text = array[num9, 0];
				if (text != null)
				{
					string a;
					if ((a = text.Trim()) != string.Empty)
					{
						if (a != null)
						{
							if (a == "Path")
							{
								num = num9;
							}
							else if (a == "Name")
							{
								num2 = num9;
							}
							else if (a == "BMP")
							{
								num3 = num9;
							}
							else if (a == "StartTime")
							{
								num4 = num9;
							}
							else if (a == "Diamonds")
							{
								num5 = num9;
							}
							else if (a == "Type")
							{
								num6 = num9;
							}
							else if (a == "MP3 version")
							{
								num7 = num9;
							}
							else if (a == "Theme")
							{
								num8 = num9;
							}
						}
					}
				}
				num9++;
			}
			// Row 0 holds the headers, so data starts at row 1.
			int num10 = 1;
			while (num10 < array.GetUpperBound(1))
			{
				Item item = new Item();
				int num11 = 0;
				while (num11 < array.GetUpperBound(0))
				{
					string text2 = array[num11, num10];
					if (text2 != null)
					{
						string text3 = text2.Trim();
						if (num11 == num)
						{
							item.path = text3;
						}
						else if (num11 == num2)
						{
							item.name = text3;
						}
						else if (num11 == num3)
						{
							// TryParse writes zero into the field when the text does not parse, so the
							// default 100 is set after a failed parse.
							if (!float.TryParse(text3, out item.bmp))
							{
								item.bmp = 100f;
							}
						}
						else if (num11 == num4)
						{
							item.startTime = 0f;
							float.TryParse(text3, out item.startTime);
						}
						else if (num11 == num5)
						{
							if (!int.TryParse(text3, out item.diamonds))
							{
								item.diamonds = 50;
							}
						}
						else if (num11 == num6)
						{
							item.type = text3;
						}
						else if (num11 == num7 && !string.IsNullOrEmpty(text3))
						{
							item.version = 0;
							int.TryParse(text3, out item.version);
						}
						else if (num11 == num8 &&  !string.IsNullOrEmpty(text3))
						{
							item.theme = -1;
							int.TryParse(text3, out item.theme);
						}
					}
					num11++;
				}
				// Rows without a name or path are skipped, and when two rows share a path the
				// first one wins.
				if (!string.IsNullOrEmpty (item.name) && !string.IsNullOrEmpty(item.path)
					&& !dictionary.ContainsKey(item.path))
				{
					dictionary.Add (item.path, item);
				}
				num10++;
			}
		}
		return dictionary;
	}

	public static string[,] SplitCsvGrid (string csvText, bool useCommas = false)
	{
		// Splits on the newline only, so a trailing carriage return stays on each line; the comma
		// regex keeps it out of unquoted fields.
		string[] array = csvText.Split ("\n" [0]);
		int num = 0;
		int i = 0;
		while (i < array.Length) {
			if (array [i].Length > 0) {
				string[] array2 = SplitCsvLine (array [i], useCommas);
				num = Mathf.Max (num, array2.Length);
			}
			i++;
		}
		// Sized as columns by rows, each one larger than needed, so cells past the end of a short
		// row stay null.
		string[,] array3 = new string[num + 1, array.Length + 1];
		int j = 0;
		while (j < array.Length) {
			string[] array4 = SplitCsvLine (array [j], useCommas);
			int k = 0;
			while (k < array4.Length) {
				array3 [k, j] = array4 [k];
				// A doubled quote inside a quoted field stands for one quote character.
				array3 [k, j] = array3 [k, j].Replace ("\"\"", "\"");
				k++;
			}
			j++;
		}
		return array3;
	}

	public static string[] SplitCsvLine (string line, bool useCommas)
	{
		if (!useCommas) {
			return line.Split (new char[] {
				' ',
				'\t',
				','
			}, StringSplitOptions.RemoveEmptyEntries);
		}
		// Each match is one field: an empty field before a comma, a quoted field whose doubled
		// quotes are kept for the caller, or plain text up to the next comma.
		return (from Match m in Regex.Matches (line, "(((?<x>(?=[,\\r\\n]+))|\"(?<x>([^\"]|\"\")+)\"|(?<x>[^,\\r\\n]+)),?)", RegexOptions.ExplicitCapture)
		select m.Groups [1].Value).ToArray<string> ();
	}
}
