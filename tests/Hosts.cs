using System.Collections.Generic;
using System.Windows.Forms;
using DG.Controls.CustomLists;

namespace DG.Controls.Tests
{
    /// <summary>
    /// A host of a virtual list: it sets the columns and the size and answers CacheVirtualRows.
    /// </summary>
    internal static class Hosts
    {
        public static CustomVList VirtualList(int iRows, params string[] arrColumns)
        {
            CustomVList list = new CustomVList();
            foreach (string strColumn in arrColumns.Length > 0 ? arrColumns : new[] { "Name", "Code" })
            {
                list.Columns.Add(strColumn, 80);
            }
            list.VirtualListSize = iRows;
            list.CacheVirtualRows += (s, e) => MakeRows(list, e.StartIndex, e.EndIndex);
            return list;
        }

        public static List<ListRow> MakeRows(CustomVList list, int iStart, int iEnd)
        {
            List<ListRow> lstRows = new List<ListRow>();
            for (int i = iStart; i <= iEnd && i < list.VirtualListSize; i++)
            {
                var row = new CustomVList.ListRowInternal(list) { Index = i, Tag = i + 100 };
                row.Fields.Add("Row " + i.ToString("D3"));
                for (int j = 1; j < list.Columns.Count; j++)
                {
                    row.Fields.Add("C" + j + "-" + i);
                }
                lstRows.Add(row);
            }
            return lstRows;
        }

        /// <summary>
        /// The client point in the middle of the first field of the row at display line iLine.
        /// </summary>
        public static System.Drawing.Point RowPoint(CustomVList list, int iLine)
        {
            int iLineHeight = list.Font.Height + list.LinePad;
            return new System.Drawing.Point(40 + (list.CheckBoxes ? 26 : 0), 2 + iLineHeight * (iLine + 1) + iLineHeight / 2 + 2);
        }
    }
}
