// Stand-in for the GDT core library: a small working replacement that reads and writes the
// GDT 2.x text format (lines LLLFFFFvalue + CR LF), with only the members GDTCSharpConvertLib calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace GDTLib
{
    /// <summary>
    /// Turns GDT text into field id/value pairs and back.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Maps each field id to its value; the values of a field id that comes again are joined
        /// with a vertical tab, in file order.
        /// </summary>
        public static Dictionary<string, string> Deserialize(string contents)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string rawLine in contents.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Length == 0)
                    continue;

                string key = line.Substring(3, 4);
                string value = line.Substring(7);
                if (fields.ContainsKey(key))
                    fields[key] += "\u000B" + value;
                else
                    fields[key] = value;
            }
            return fields;
        }

        /// <summary>
        /// Writes one record: the 8000 record type line, the 8100 record length line, then one
        /// line per tuple in the order given.
        /// </summary>
        public static string Serialize(List<Tuple<string, string>> records, string recordType)
        {
            StringBuilder body = new StringBuilder();
            foreach (Tuple<string, string> record in records)
            {
                body.Append(Line(record.Item1, record.Item2));
            }

            string typeLine = Line("8000", recordType);
            // The 8100 line holds a five-digit value, so its own length is always 3 + 4 + 5 + 2.
            int recordLength = typeLine.Length + 14 + body.Length;
            return typeLine + Line("8100", recordLength.ToString("D5")) + body;
        }

        private static string Line(string fieldId, string value)
        {
            return (3 + 4 + value.Length + 2).ToString("D3") + fieldId + value + "\r\n";
        }
    }
}
