// Stand-in for Excel's automation objects, which no machine here has. It answers only the
// late-bound calls that ExcelImageExtractor and OfficeHelper make. Workbooks are read with
// ExcelDataReader; CopyPicture puts a plain white bitmap of the range's size on the clipboard,
// since Excel's rendering is not rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// Reads every sheet of the workbook and finds the rows and columns it uses. A missing or
        /// unreadable file throws.
        /// </summary>
        public Workbook Open(string filename)
        {
            List<Worksheet> sheets = new List<Worksheet>();

            using (FileStream stream = File.OpenRead(filename))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    int firstRow = int.MaxValue, lastRow = -1, firstColumn = int.MaxValue, lastColumn = -1;

                    for (int row = 0; reader.Read(); row++)
                    {
                        for (int column = 0; column < reader.FieldCount; column++)
                        {
                            object value = reader.GetValue(column);
                            if (value != null && value.ToString() != "")
                            {
                                firstRow = Math.Min(firstRow, row);
                                lastRow = Math.Max(lastRow, row);
                                firstColumn = Math.Min(firstColumn, column);
                                lastColumn = Math.Max(lastColumn, column);
                            }
                        }
                    }

                    sheets.Add(new Worksheet(lastRow < 0 ? new Range(0, 0) : new Range(lastRow - firstRow + 1, lastColumn - firstColumn + 1)));
                } while (reader.NextResult());
            }

            return new Workbook(sheets);
        }
    }

    public class Workbook
    {
        private readonly List<Worksheet> sheets;

        public Workbook(List<Worksheet> sheets)
        {
            this.sheets = sheets;
        }

        public List<Worksheet> Sheets()
        {
            return sheets;
        }

        /// <summary>Sheet number index, 1-based.</summary>
        public Worksheet Sheets(int index)
        {
            return sheets[index - 1];
        }
    }

    public class Worksheet
    {
        private static readonly Regex Address = new Regex(@"^([A-Z]+)(\d+)(?::([A-Z]+)(\d+))?$", RegexOptions.IgnoreCase);

        public Worksheet(Range usedRange)
        {
            UsedRange = usedRange;
        }

        public Range UsedRange { get; }

        public void Activate()
        {
        }

        /// <summary>The range at an address such as "B2" or "A1:C3"; anything else throws.</summary>
        public Range Range(string address)
        {
            Match match = Address.Match(address);
            if (!match.Success)
            {
                throw new ArgumentException("Not a cell address: " + address);
            }

            int rows = Math.Abs(RowNumber(match.Groups, 4) - RowNumber(match.Groups, 2)) + 1;
            int columns = Math.Abs(ColumnNumber(match.Groups, 3) - ColumnNumber(match.Groups, 1)) + 1;
            return new Range(rows, columns);
        }

        private static int RowNumber(GroupCollection groups, int group)
        {
            return int.Parse(groups[groups[group].Success ? group : 2].Value);
        }

        private static int ColumnNumber(GroupCollection groups, int group)
        {
            int number = 0;
            foreach (char letter in groups[groups[group].Success ? group : 1].Value.ToUpperInvariant())
            {
                number = number * 26 + (letter - 'A' + 1);
            }
            return number;
        }
    }

    public class Range
    {
        public const int PixelsPerRow = 20;
        public const int PixelsPerColumn = 64;

        public Range(int rows, int columns)
        {
            Rows = new Lines(rows);
            Columns = new Lines(columns);
        }

        public Lines Rows { get; }

        public Lines Columns { get; }

        public void CopyPicture(int appearance, int format)
        {
            using (Bitmap picture = new Bitmap(Columns.Count * PixelsPerColumn, Rows.Count * PixelsPerRow))
            {
                using (Graphics g = Graphics.FromImage(picture))
                {
                    g.Clear(Color.White);
                }
                System.Windows.Forms.Clipboard.SetImage(picture);
            }
        }
    }

    /// <summary>The rows or the columns of a range, of which only the count is asked.</summary>
    public class Lines
    {
        public Lines(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}
