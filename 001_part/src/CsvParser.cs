/*
 * Splits delimited text into rows of string fields. DetectSeparator guesses the separator from the
 * first line. Parse walks the text one character at a time and lazily yields each row when it
 * reaches a line break or the end. The quoted and rowHasData flags carry over between characters,
 * so a qualified field can span lines and an empty line yields no row.
 */
using System.Collections.Generic;
using System.Text;

//////////////////////////////////////////////////////////////////////
// Csv Parser: rows of fields, with a separator and a text qualifier
//////////////////////////////////////////////////////////////////////

public static class CsvParser
{
	/// <summary>
	/// Order matters: only a strictly higher count replaces the best, so on a tie the earlier
	/// candidate wins, e.g. "a;b,c" gives ';'.
	/// </summary>
	private static readonly char[] candidates = { ';', ',', '\t', '|' };

	// The candidate that appears most often outside quotes in the first line.
	public static char DetectSeparator(string text)
	{
		char best = ',';
		int bestCount = 0;
		if (string.IsNullOrEmpty(text))
		{
			return best;
		}
		int end = text.IndexOfAny(new[] { '\r', '\n' });
		string firstLine = end < 0 ? text : text.Substring(0, end);
		foreach (char candidate in candidates)
		{
			int count = 0;
			bool quoted = false;
			foreach (char c in firstLine)
			{
				// This always toggles on '"', whatever qualifier Parse is later given.
				if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == candidate && !quoted)
				{
					count++;
				}
			}
			if (count > bestCount)
			{
				best = candidate;
				bestCount = count;
			}
		}
		return best;
	}

	// A qualified field may hold separators, line breaks and doubled qualifiers.
	public static IEnumerable<IList<string>> Parse(string text, char separator, char qualifier)
	{
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		bool rowHasData = false;
		int i = 0;
		while (i < text.Length)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == qualifier)
				{
					// A doubled qualifier inside a qualified field is one literal qualifier, e.g.
					// "a""b" becomes a"b.
					if (i + 1 < text.Length && text[i + 1] == qualifier)
					{
						field.Append(qualifier);
						i++;
					}
					else
					{
						quoted = false;
					}
				}
				else
				{
					field.Append(c);
				}
			}
			else if (c == qualifier)
			{
				quoted = true;
				rowHasData = true;
			}
			else if (c == separator)
			{
				row.Add(field.ToString());
				field.Clear();
				rowHasData = true;
			}
			else if (c == '\r' || c == '\n')
			{
				// CRLF is skipped as one break, so it never yields an extra empty row.
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
				{
					i++;
				}
				// A line holding only a separator still yields a row of two empty fields.
				if (rowHasData || field.Length > 0)
				{
					row.Add(field.ToString());
					yield return row;
				}
				row = new List<string>();
				field.Clear();
				rowHasData = false;
			}
			else
			{
				field.Append(c);
				rowHasData = true;
			}
			i++;
		}
		if (rowHasData || field.Length > 0)
		{
			row.Add(field.ToString());
			yield return row;
		}
	}
}
