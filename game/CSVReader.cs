/*
 * Parses CSV text into a string grid indexed [column, row] and turns a song table with a header
 * row into a dictionary of Item keyed by path. GetConfig calls SplitCsvGrid in comma mode, which
 * sizes the grid from the widest line, fills it through SplitCsvLine and collapses doubled quotes.
 * GetConfig then maps header names in row 0 to column indexes and reads each later row into one
 * Item.
 */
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

	/// <summary>
	/// Walks rows in the outer loop and columns in the inner one; GetUpperBound is length minus
	/// one, so it skips exactly the padding column and row that SplitCsvGrid adds.
	/// </summary>
	public static void DebugOutputGrid (string[,] grid)
	{
		string textOutput = string.Empty;
		int row = 0;
		while (row < grid.GetUpperBound(1)) {
			int column = 0;
			while (column < grid.GetUpperBound(0)) {
				textOutput += grid [column, row];
				textOutput += "|";
				column++;
			}
			textOutput += "\n";
			row++;
		}
	}

	public static Dictionary<string, Item> GetConfig (string csvText)
	{
		string[,] grid = SplitCsvGrid (csvText ?? string.Empty, true);
		Dictionary<string, Item> songs = new Dictionary<string, Item>();
		if(!string.IsNullOrEmpty(csvText))
		{
			// A column whose header is absent stays -1, which no column index equals, so the
			// matching Item field is never read from the file.
			int pathColumn = -1;
			int nameColumn = -1;
			int bmpColumn = -1;
			int startTimeColumn = -1;
			int diamondsColumn = -1;
			int typeColumn = -1;
			int versionColumn = -1;
			int themeColumn = -1;
			int headerIndex = 0;
			while (headerIndex < grid.GetUpperBound(0))
			{
				string header = grid[headerIndex, 0];
				if (header != null)
				{
					string headerName;
					if ((headerName = header.Trim()) != string.Empty)
					{
						if (headerName != null)
						{
							if (headerName == "Path")
							{
								pathColumn = headerIndex;
							}
							else if (headerName == "Name")
							{
								nameColumn = headerIndex;
							}
							else if (headerName == "BMP")
							{
								bmpColumn = headerIndex;
							}
							else if (headerName == "StartTime")
							{
								startTimeColumn = headerIndex;
							}
							else if (headerName == "Diamonds")
							{
								diamondsColumn = headerIndex;
							}
							else if (headerName == "Type")
							{
								typeColumn = headerIndex;
							}
							else if (headerName == "MP3 version")
							{
								versionColumn = headerIndex;
							}
							else if (headerName == "Theme")
							{
								themeColumn = headerIndex;
							}
						}
					}
				}
				headerIndex++;
			}
			// Row 0 holds the headers, so data starts at row 1.
			int row = 1;
			while (row < grid.GetUpperBound(1))
			{
				Item item = new Item();
				int column = 0;
				while (column < grid.GetUpperBound(0))
				{
					string cell = grid[column, row];
					if (cell != null)
					{
						string value = cell.Trim();
						if (column == pathColumn)
						{
							item.path = value;
						}
						else if (column == nameColumn)
						{
							item.name = value;
						}
						else if (column == bmpColumn)
						{
							// TryParse writes zero into the field when the text does not parse, so the
							// default 100 is set after a failed parse.
							if (!float.TryParse(value, out item.bmp))
							{
								item.bmp = 100f;
							}
						}
						else if (column == startTimeColumn)
						{
							item.startTime = 0f;
							float.TryParse(value, out item.startTime);
						}
						else if (column == diamondsColumn)
						{
							if (!int.TryParse(value, out item.diamonds))
							{
								item.diamonds = 50;
							}
						}
						else if (column == typeColumn)
						{
							item.type = value;
						}
						else if (column == versionColumn && !string.IsNullOrEmpty(value))
						{
							// A blank version cell is skipped and keeps the Item's own value; a
							// non-numeric one ends as 0.
							item.version = 0;
							int.TryParse(value, out item.version);
						}
						else if (column == themeColumn &&  !string.IsNullOrEmpty(value))
						{
							item.theme = -1;
							int.TryParse(value, out item.theme);
						}
					}
					column++;
				}
				// Rows lacking a name or path are dropped, and for a repeated path only the first
				// row is kept; e.g. two rows with path a keep the upper one.
				if (!string.IsNullOrEmpty (item.name) && !string.IsNullOrEmpty(item.path)
					&& !songs.ContainsKey(item.path))
				{
					songs.Add (item.path, item);
				}
				row++;
			}
		}
		return songs;
	}

	public static string[,] SplitCsvGrid (string csvText, bool useCommas = false)
	{
		string[] lines = csvText.Split ("\n" [0]);
		// A first pass finds the widest non-empty line so the grid is allocated once.
		int columnCount = 0;
		int i = 0;
		while (i < lines.Length) {
			if (lines [i].Length > 0) {
				string[] fields = SplitCsvLine (lines [i], useCommas);
				columnCount = Mathf.Max (columnCount, fields.Length);
			}
			i++;
		}
		// The grid is one slot larger than the widest line and the line count; cells past a line's
		// last field stay null.
		string[,] grid = new string[columnCount + 1, lines.Length + 1];
		int j = 0;
		// Empty lines still take a grid row, left all null, since neither split mode yields fields
		// for them.
		while (j < lines.Length) {
			string[] fields = SplitCsvLine (lines [j], useCommas);
			int k = 0;
			while (k < fields.Length) {
				grid [k, j] = fields [k];
				// Doubled quotes are collapsed here, after SplitCsvLine has already removed a
				// quoted field's outer quotes.
				grid [k, j] = grid [k, j].Replace ("\"\"", "\"");
				k++;
			}
			j++;
		}
		return grid;
	}

	public static string[] SplitCsvLine (string line, bool useCommas)
	{
		// Without comma mode any run of spaces, tabs or commas separates fields, empty fields
		// vanish and quotes are not honoured.
		if (!useCommas) {
			return line.Split (new char[] {
				' ',
				'\t',
				','
			}, StringSplitOptions.RemoveEmptyEntries);
		}
		// Each match is one field in the named group x, which ExplicitCapture makes group 1: an
		// empty field before a comma or line break, a quoted field without its outer quotes, or an
		// unquoted run. For a,"b ""c""",,d the fields are a, b ""c"", an empty one and d.
		return (from Match m in Regex.Matches (line, "(((?<x>(?=[,\\r\\n]+))|\"(?<x>([^\"]|\"\")+)\"|(?<x>[^,\\r\\n]+)),?)", RegexOptions.ExplicitCapture)
		select m.Groups [1].Value).ToArray<string> ();
	}
}
