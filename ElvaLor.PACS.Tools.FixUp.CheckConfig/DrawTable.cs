/*
 * Builds a plain-text table from headers and string rows and returns it as one string. AddHeader
 * and AddRow only collect data. Draw sizes each column to its widest text, then writes a dashed
 * border, the header row, another border, every data row and a closing border, with '|' between
 * cells and '\n' after each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElvaLor.PACS.Tools.FixUp.CheckConfig
{
    class DrawTable
    {
        /// <summary>
        /// Each header fixes one column, and its flag chooses centered rather than left-aligned
        /// text for every cell in that column, the header included.
        /// </summary>
        public void AddHeader(string name, bool centerContent)
        {
            mHeaders.Add((name, centerContent));
        }

        /// <summary>
        /// Rows may be shorter or longer than the header list: missing cells are drawn blank, and
        /// cells past the last header are neither measured nor drawn.
        /// </summary>
        public void AddRow(List<string> row)
        {
            mRows.Add(row);
        }

        public string Draw()
        {
            StringBuilder builder = new StringBuilder(1024);
            List<int> headerLengths = new List<int>();
            int tableWidth = 0;
            for (int i = 0; i < mHeaders.Count; ++i)
            {
                int length = mHeaders[i].Item1.Length;
                foreach (var row in mRows)
                {
                    if( i < row.Count )
                    {
                        length = Math.Max(length, row[i].Length);
                    }
                }
                // The two extra characters hold a space on each side of the text. Example: header
                // "Name" and longest cell "Alice" give a width of 5 + 2 = 7.
                headerLengths.Add(length + 2);
                tableWidth += length + 2;
            }

            // Add headers + header row separators
            tableWidth += mHeaders.Count + 1;

            DrawSeparator(builder, tableWidth);
            DrawRow(builder, headerLengths, mHeaders.Select(h => h.Item1).ToList());
            DrawSeparator(builder, tableWidth);

            foreach (var row in mRows)
            {
                DrawRow(builder, headerLengths, row);
            }

            DrawSeparator(builder, tableWidth);

            return builder.ToString();
        }

        private void DrawSeparator(StringBuilder sb, int tableWidth)
        {
            sb.Append('+');
            for (int i = 0; i < tableWidth - 2; ++i)
            {
                sb.Append('-');
            }
            sb.Append("+\n");
        }

        private void DrawRow(StringBuilder sb, List<int> headerLengths, List<string> values)
        {
            sb.Append('|');
            for (int i=0; i < headerLengths.Count; ++i)
            {
                string value;
                if( i >= values.Count )
                {
                    value = "";
                }
                else
                {
                    value = " " + values[i] + " ";
                }
                if( mHeaders[i].Item2 )
                {
                    // Center align
                    int leftIndent = (headerLengths[i] - value.Length) / 2;
                    // Integer division puts any odd spare space on the right. Example: " Name " (6
                    // characters) in width 7 gets (7 - 6) / 2 = 0 left padding and one trailing
                    // space.
                    value = value.PadLeft(value.Length + leftIndent).PadRight(headerLengths[i]);
                    sb.Append(value);

                }
                else
                {
                    value = value.PadRight(headerLengths[i]);
                    sb.Append(value);
                }
                
                sb.Append("|");
            }
            sb.Append('\n');
        }

        private List<(string, bool)> mHeaders = new List<(string, bool)>();
        private List<List<string>> mRows = new List<List<string>>();
    }
}
