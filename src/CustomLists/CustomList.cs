using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DG.Controls.CustomLists
{
    /// <summary>
    /// A CustomVList that holds its own rows in Rows and serves them to the view. Rows are built
    /// with RowAdd or SetRowForUpdate, then FieldAdd for each field, then RowCommit.
    /// </summary>
    public class CustomList : CustomVList
    {
        private readonly ListRowCollection _lstRows;
        private ListRowInternal _oEditRow = null;
        private int _iEditField = 0;

        public CustomList()
        {
            _lstRows = new RowCollection(this);
        }

        public ListRowCollection Rows
        {
            get { return _lstRows; }
        }

        #region Row Building

        /// <summary>
        /// Starts a new row at the end of the list, under the key given.
        /// </summary>
        public void RowAdd(string strKey)
        {
            _oEditRow = (ListRowInternal)Rows.Add(strKey, -1);
            _iEditField = 0;
        }

        /// <summary>
        /// Starts rewriting the fields of the row at iIndex, from the first one.
        /// </summary>
        public void SetRowForUpdate(int iIndex)
        {
            _oEditRow = (ListRowInternal)Rows[iIndex];
            _iEditField = 0;
        }

        public void FieldAdd(string strText)
        {
            if (_iEditField < _oEditRow.Fields.Count)
            {
                _oEditRow.Fields[_iEditField].Text = strText;
            }
            else
            {
                _oEditRow.Fields.Add(strText);
            }
            _iEditField++;
        }

        public ListRow RowCommit()
        {
            ListRow oRow = _oEditRow;
            _oEditRow = null;
            ((ListRowInternal)oRow).Invalidate();
            return oRow;
        }

        #endregion Row Building

        /// <summary>
        /// Empties the list, rows included. Rows.Clear() calls back into Clear, where the rows are
        /// already gone and the view is reset.
        /// </summary>
        public override void Clear()
        {
            if (Rows.Count > 0)
            {
                Rows.Clear();
            }
            else
            {
                base.Clear();
            }
        }

        protected override List<ListRow> OnCacheVirtualRows(DGCacheVirtualRowsEventArgs args)
        {
            int iEndIndex = Math.Min(args.EndIndex, Rows.Count - 1);
            if (args.StartIndex > iEndIndex)
            {
                return new List<ListRow>();
            }
            return Rows.GetRange(args.StartIndex, iEndIndex - args.StartIndex + 1);
        }

        /// <summary>
        /// Sorts Rows in memory by the sort column, in the Sorting order, by the column's sort
        /// type. Rows that tie keep their earlier order.
        /// </summary>
        protected override bool SortList()
        {
            if (!_bSortingEnabled || _iSortColumn < 0)
            {
                return false;
            }
            int iDataIndex = SortDataIndex;
            enmSortTypes enmSortType = Columns[_iSortColumn].Tag is enmSortTypes ? (enmSortTypes)Columns[_iSortColumn].Tag : enmSortTypes.lvSortUnset;
            int iDirection = _SortDirection == enmSortDirection.Ascending ? 1 : -1;
            Rows.Sort(Comparer<ListRow>.Create((x, y) =>
            {
                int iCompare = CompareRows(x, y, iDataIndex, enmSortType) * iDirection;
                return iCompare != 0 ? iCompare : x.Index.CompareTo(y.Index);
            }));
            return true;
        }

        private int CompareRows(ListRow x, ListRow y, int iDataIndex, enmSortTypes enmSortType)
        {
            string strX = x.Fields[iDataIndex].Text;
            string strY = y.Fields[iDataIndex].Text;
            switch (enmSortType)
            {
                case enmSortTypes.lvSortNumber:
                    return Nullable.Compare(ParseNumber(strX), ParseNumber(strY));
                case enmSortTypes.lvSortDate:
                    return ParseDate(strX).CompareTo(ParseDate(strY));
                case enmSortTypes.lvSortChecked:
                    return x.Checked.CompareTo(y.Checked);
                case enmSortTypes.lvSortIcon:
                    return string.Compare(x.Fields[iDataIndex].ImageKey, y.Fields[iDataIndex].ImageKey, StringComparison.CurrentCultureIgnoreCase);
                case enmSortTypes.lvSortAlphaNumber:
                    return CompareAlphaNumber(strX, strY);
                case enmSortTypes.lvSortKey:
                    return string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
                default:
                    return string.Compare(strX, strY, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// The number in the text, read with the list's currency format; empty or unparsable
        /// text sorts before every number.
        /// </summary>
        private decimal? ParseNumber(string strText)
        {
            decimal dValue;
            return decimal.TryParse(strText, NumberStyles.Any, ActiveCurrency.FormatProvider, out dValue) ? dValue : (decimal?)null;
        }

        private DateTime ParseDate(string strText)
        {
            DateTime dtValue;
            return DateTime.TryParse(strText, CultureInfo.CurrentCulture, DateTimeStyles.None, out dtValue) ? dtValue : DateTime.MinValue;
        }

        /// <summary>
        /// Compares text with its runs of digits taken as numbers, so "A9" comes before "A10".
        /// </summary>
        private static int CompareAlphaNumber(string strX, string strY)
        {
            string[] arrX = Regex.Split(strX, @"(\d+)");
            string[] arrY = Regex.Split(strY, @"(\d+)");
            for (int i = 0; i < Math.Min(arrX.Length, arrY.Length); i++)
            {
                // Split with a captured group puts the digit runs at the odd positions; a longer
                // run without leading zeros is the larger number.
                string strRunX = arrX[i].TrimStart('0');
                string strRunY = arrY[i].TrimStart('0');
                int iCompare = i % 2 == 1
                    ? (strRunX.Length != strRunY.Length ? strRunX.Length.CompareTo(strRunY.Length) : string.CompareOrdinal(strRunX, strRunY))
                    : string.Compare(arrX[i], arrY[i], StringComparison.CurrentCultureIgnoreCase);
                if (iCompare != 0)
                {
                    return iCompare;
                }
            }
            return arrX.Length.CompareTo(arrY.Length);
        }

        /// <summary>
        /// Keeps VirtualListSize equal to the row count, and the view's cache in step, as rows are
        /// added and inserted.
        /// </summary>
        private class RowCollection : ListRowCollection
        {
            internal RowCollection(CustomList parent) : base(parent) { }

            [Obsolete]
            public override void Add(ListRow it)
            {
                base.Add(it);
                _parent.VirtualListSize = Count;
            }

            [Obsolete]
            public override void Insert(int i, ListRow it)
            {
                base.Insert(i, it);
                ((CustomList)_parent).ClearCachedRows(true);
                _parent.VirtualListSize = Count;
            }
        }
    }
}
