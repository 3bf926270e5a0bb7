// Stand-in for the maker's result set: the whole first result set read into memory, with a
// current row, and the cursors that the virtual list scrolls. Here every cursor reads all rows
// at Open; the real scrolling cursors page on the server.
using System;
using System.Collections.Generic;
using System.Data.Common;
using DG.Common.Utils.Format;
using DG.DB.Utils;

namespace DG.DB
{
    public class Results : IDisposable
    {
        private readonly List<object[]> _lstRows = new List<object[]>();
        private readonly string[] _arrNames;
        private readonly Type[] _arrTypes;
        private int _iRow = 0;

        internal Results(DbDataReader oReader)
        {
            _arrNames = new string[oReader.FieldCount];
            _arrTypes = new Type[oReader.FieldCount];
            for (int i = 0; i < oReader.FieldCount; i++)
            {
                _arrNames[i] = oReader.GetName(i);
                _arrTypes[i] = oReader.GetFieldType(i);
            }
            while (oReader.Read())
            {
                object[] arrValues = new object[oReader.FieldCount];
                oReader.GetValues(arrValues);
                _lstRows.Add(arrValues);
            }
        }

        public bool HasMoreRecords()
        {
            return _iRow < _lstRows.Count;
        }

        public void MoveNext()
        {
            _iRow++;
        }

        public void MoveTo(int iRow)
        {
            _iRow = iRow;
        }

        public int RecordCount()
        {
            return _lstRows.Count;
        }

        public int ColumnCount()
        {
            return _arrNames.Length;
        }

        /// <summary>
        /// The value in the current row; DBNull for NULL.
        /// </summary>
        public object FieldValue(int iColumn)
        {
            return _lstRows[_iRow][iColumn];
        }

        public int FieldValueInt(int iColumn)
        {
            return Convert.ToInt32(FieldValue(iColumn));
        }

        public bool FieldValueBool(int iColumn)
        {
            return Convert.ToBoolean(FieldValue(iColumn));
        }

        public Type FieldType(int iColumn)
        {
            return _arrTypes[iColumn];
        }

        public Type ColumnType(int iColumn)
        {
            return _arrTypes[iColumn];
        }

        public string FieldName(int iColumn)
        {
            return _arrNames[iColumn];
        }

        public string ForceFieldValueStringFormatted(int iColumn, IFormatProvider oProvider)
        {
            return ForceFieldValueStringFormatted(iColumn, DataFormatHint.None, oProvider);
        }

        /// <summary>
        /// "" for NULL; a number with the Currency hint as money; else the value's own text.
        /// </summary>
        public string ForceFieldValueStringFormatted(int iColumn, DataFormatHint enmHint, IFormatProvider oProvider)
        {
            object oValue = FieldValue(iColumn);
            if (oValue is DBNull)
            {
                return "";
            }
            IFormattable oFormattable = oValue as IFormattable;
            if (oFormattable == null)
            {
                return oValue.ToString();
            }
            bool bNumber = oValue is decimal || oValue is double || oValue is float || oValue is int || oValue is long || oValue is short;
            return oFormattable.ToString(bNumber && enmHint == DataFormatHint.Currency ? "C" : null, oProvider);
        }

        public void Dispose()
        {
            _lstRows.Clear();
        }
    }

    public enum ScrollableDataTypes
    {
        RowNumberCursor = 0,
        DBCursor,
        OffsetCursor,
    }

    public interface IScrollableData : IDisposable
    {
        bool IsOpen { get; }

        int PageSize { get; set; }

        /// <summary>
        /// Runs the query and returns its row count.
        /// </summary>
        int Open(SQLString sq);

        void ScrollTo(int iRow);

        object FieldValue(int iColumn);

        string ForceFieldValueStringFormatted(int iColumn, IFormatProvider oProvider);

        string ForceFieldValueStringFormatted(int iColumn, DataFormatHint enmHint, IFormatProvider oProvider);

        int ColumnCount();

        void Close();
    }

    /// <summary>
    /// Reads every row at Open.
    /// </summary>
    public class FirehoseCursor : IScrollableData
    {
        private Results _rs;

        public bool IsOpen => _rs != null;

        public int PageSize { get; set; }

        public int Open(SQLString sq)
        {
            Close();
            Connection.ExecuteSQLStringWithRs(sq, out _rs);
            return _rs.RecordCount();
        }

        public void ScrollTo(int iRow)
        {
            _rs.MoveTo(iRow);
        }

        public object FieldValue(int iColumn)
        {
            return _rs.FieldValue(iColumn);
        }

        public string ForceFieldValueStringFormatted(int iColumn, IFormatProvider oProvider)
        {
            return _rs.ForceFieldValueStringFormatted(iColumn, oProvider);
        }

        public string ForceFieldValueStringFormatted(int iColumn, DataFormatHint enmHint, IFormatProvider oProvider)
        {
            return _rs.ForceFieldValueStringFormatted(iColumn, enmHint, oProvider);
        }

        public int ColumnCount()
        {
            return _rs.ColumnCount();
        }

        public void Close()
        {
            Connection.CloseResults(_rs);
            _rs = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class ServerScrollingCursor : FirehoseCursor
    {
    }

    public class RownumScrollingCursor : FirehoseCursor
    {
    }
}
