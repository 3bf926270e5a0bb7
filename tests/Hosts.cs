using System;
using System.Collections.Generic;
using System.Drawing;
using DG.Controls.CustomLists;

namespace DG.Controls.Tests
{
    /// <summary>
    /// A host of a virtual list: it sets the columns and the size and answers CacheVirtualRows.
    /// Row i shows a two-letter name that sorts in row order ("aa", "ab", ...) and "R" + i; its Tag is i + 100.
    /// </summary>
    internal static class Hosts
    {
        public static CustomVList VirtualList(int iRows, Action<CustomVList.ListRowInternal> customize = null)
        {
            CustomVList list = new CustomVList();
            list.Columns.Add("Name", 80);
            list.Columns.Add("Code", 80);
            list.VirtualListSize = iRows;
            list.CacheVirtualRows += (s, e) =>
            {
                List<ListRow> lstRows = new List<ListRow>();
                for (int i = e.StartIndex; i <= e.EndIndex && i < list.VirtualListSize; i++)
                {
                    var row = new CustomVList.ListRowInternal(list) { Index = i, Tag = i + 100 };
                    row.Fields.Add(Name(i));
                    row.Fields.Add("R" + i);
                    customize?.Invoke(row);
                    lstRows.Add(row);
                }
                return lstRows;
            };
            return list;
        }

        public static string Name(int i)
        {
            return "" + (char)('a' + i / 26) + (char)('a' + i % 26);
        }

        public static int LineHeight(CustomVList list)
        {
            return list.Font.Height + list.LinePad;
        }

        /// <summary>
        /// The client point at x in the middle of the row on display line iLine (0 below the header).
        /// </summary>
        public static Point RowPoint(CustomVList list, int iLine, int x = 40)
        {
            int iLineHeight = LineHeight(list);
            return new Point(x, 4 + iLineHeight * (iLine + 1) + iLineHeight / 2);
        }

        public static void ClickRow(CustomVList list, int iLine, string strModifier = null, int x = 40, int iClicks = 1)
        {
            Point pt = RowPoint(list, iLine, x);
            Ui.Click(list, pt.X, pt.Y, strModifier, iClicks);
        }

        public static int FirstVisibleIndex(CustomVList list)
        {
            return list.GetRowAt(RowPoint(list, 0).Y).Index;
        }
    }
}
