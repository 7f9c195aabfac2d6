using System;
using System.Collections.Generic;

namespace ConvertExcelToVideo4dots
{
    /// <summary>
    /// The sheets named by a ranges text: comma-separated entries, each a sheet number "3" or a
    /// span "1-3", optionally followed by ":" and a cell address. An entry that is only an
    /// address ("A1:C3") names no sheet, and a text that names no sheet covers every sheet.
    /// </summary>
    public class StringRange
    {
        private List<int[]> Spans = new List<int[]>();

        public StringRange(string ranges)
        {
            foreach (string entry in ranges.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sheets = entry.Split(':')[0].Trim();
                string[] bounds = sheets.Split('-');
                int from;
                int to;

                if (bounds.Length == 1 && int.TryParse(bounds[0], out from))
                {
                    Spans.Add(new int[] { from, from });
                }
                else if (bounds.Length == 2 && int.TryParse(bounds[0], out from) && int.TryParse(bounds[1], out to))
                {
                    Spans.Add(new int[] { from, to });
                }
            }
        }

        public bool IsInRange(int index)
        {
            if (Spans.Count == 0)
            {
                return true;
            }

            foreach (int[] span in Spans)
            {
                if (index >= span[0] && index <= span[1])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
