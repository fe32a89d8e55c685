// Stands in for the spreadsheet host's file loading: the in-memory workbook of the host stand-in is
// read from comma-separated files instead of a workbook file.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Teldetix.Host
{
    /// <summary>
    /// Reads comma-separated text: fields may be quoted with double quotes, a quoted field may hold
    /// commas, line breaks and doubled quotes. Unquoted fields are kept as they are, spaces included.
    /// </summary>
    public static class Csv
    {
        public static List<string[]> ReadFile(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        public static List<string[]> Parse(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false;
            bool rowHasContent = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (inQuotes)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        inQuotes = true;
                        rowHasContent = true;
                        break;
                    case ',':
                        row.Add(field.ToString());
                        field.Clear();
                        rowHasContent = true;
                        break;
                    case '\r':
                        break;
                    case '\n':
                        EndRow();
                        break;
                    default:
                        field.Append(c);
                        rowHasContent = true;
                        break;
                }
            }

            if (rowHasContent)
            {
                EndRow();
            }
            return rows;

            void EndRow()
            {
                if (rowHasContent)
                {
                    row.Add(field.ToString());
                    rows.Add(row.ToArray());
                }
                else
                {
                    rows.Add(new string[0]);
                }
                row.Clear();
                field.Clear();
                rowHasContent = false;
            }
        }
    }
}
