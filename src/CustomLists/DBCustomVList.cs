/*
 * Shows the rows of a database query, or of a stored procedure's result set, in a virtual list,
 * and builds rows only when the list asks for them. SetListInfo loads the query text and columns
 * from a list dialog definition and parses the SELECT. Refresh then builds the SQL with
 * RefreshListQuery and GetOrderCriteria, opens a scrollable cursor (query mode) or a Results set
 * (procedure mode), and sets VirtualListSize. OnCacheVirtualRows and the row collection's indexer
 * then read rows by position from that open data source, with data column 0 holding each row's
 * integer ID as its Tag. The sort order lists the current sort column, then the one sorted before
 * it, then the first column. SelectRowByID scrolls to an ID in large lists by counting, with one
 * SQL query, how many rows sort before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DG.DB;
using DG.DB.Parsing;
using DG.DB.Utils;
using DG.DB.Utils.ControlBL;
using DG.EA.UI;
using eci.stg.common;

namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Adds database-backed rows to CustomVList; the ISupportInitialize members are empty.
    /// </summary>
    public class DBCustomVList : CustomVList, System.ComponentModel.ISupportInitialize
    {
        #region DB Extensions

        // Available constructors
        public DBCustomVList()
        {
            // Keeps the inherited font size and changes only the face.
            this.Font = new Font("Tahoma", this.Font.Size);

            // When the control is placed on a form, the handler hooks that form's FormClosed event
            // so closing the form disposes the list.
            this.ParentChanged += new EventHandler(DGeListView_ParentChanged);
            _bSortingEnabled = true;
            this.RowChecked += new RowCheckedEventHandler(DGeListView_RowChecked);

            // Replaces the row storage with a collection that reads each row from the open data
            // source by index and rejects every edit.
            _lstRows = new DBCustomVList.VirtualListRowCollection(this);
            // These are static events, so Connection holds a reference to this control until
            // Dispose removes both handlers.
            DG.DB.Connection.ConnectionSuspending += new EventHandler(DB_ConnectionSuspending);
            DG.DB.Connection.ConnectionRefreshed += new EventHandler(DB_ConnectionRefreshed);
        }

        protected override void OnConfiguring(ConfigurationEventArgs args)
        {
            // The base handler runs first; the cursor type is then taken from the settings only
            // when the "ListCursorType" key is present, otherwise the current value stays.
            base.OnConfiguring(args);

            if (args.Settings.ContainsKey("ListCursorType")) {
              _enmCursorType = (ScrollableDataTypes)args.Settings["ListCursorType"];
            }
        }

        /// <summary>
        /// Query-mode cursor; it is null between CloseCursor and the next Refresh, and it is never
        /// created in procedure mode.
        /// </summary>
        protected DG.DB.IScrollableData _cur;
        /// <summary>
        /// Procedure-mode result set filled by Refresh; released by CloseCursor or disposed on a
        /// connection refresh.
        /// </summary>
        protected DG.DB.Results _rs;
        /// <summary>
        /// Parameter text appended after "EXEC &lt;query&gt;"; SetListInfo resets it and, for
        /// procedures, seeds the placeholders.
        /// </summary>
        public SQLString ProcParams { get; set; } = new SQLString();
        /// <summary>
        /// Holds the last parsed SELECT; its select field list drives the ORDER BY expressions and
        /// the FROM offsets that SelectRowByID uses.
        /// </summary>
        protected DG.DB.Parsing.SQLParser _prs = new DG.DB.Parsing.SQLParser();
        /// <summary>
        /// SQL text rebuilt by RefreshListQuery on every Refresh or GetListQuery call.
        /// </summary>
        protected SQLString _sq = new SQLString();
        /// <summary>
        /// Count query built by SelectRowByID for large lists.
        /// </summary>
        protected SQLString _sqCount = new SQLString();
        /// <summary>
        /// Column that was sorted before the current one, or -1 when there is none;
        /// GetOrderCriteria uses it as the second sort key.
        /// </summary>
        private int _iSortColumnPrev = -1;
        /// <summary>
        /// First and last index of the block last built by OnCacheVirtualRows; Refresh sets both to
        /// 0.
        /// </summary>
        private int _iPrevStart = -1;
        private int _iPrevEnd = -1;

        /// <summary>
        /// SELECT and FROM text joined with one space; in procedure mode RefreshListQuery executes
        /// this text after "EXEC".
        /// </summary>
        private string _strQuery = "";
        private string _strSelect = "";
        private string _strFrom = "";
        /// <summary>
        /// Where text appended verbatim after the FROM clause, so it carries its own WHERE keyword.
        /// </summary>
        private string _strQueryWhere = "";
        /// <summary>
        /// Extra FROM text inserted before the where text only when _bUseExtendedFrom is set.
        /// </summary>
        private string _strQueryFromEx = "";
        private string _strOrderBy = "";
        private string _strProcName = "";
        /// <summary>
        /// True after SetListInfo until the next Refresh; while true, Refresh does not try to
        /// restore the previous selection.
        /// </summary>
        private bool _bQueryIsNew = true;
        private bool _bOnItemCheckSelectLine = false;
        private string _strDialogType;
        /// <summary>
        /// Cache for ColumnString; built once, when first read with at least one column.
        /// </summary>
        private string _sColumnString;
        private bool _bUseExtendedFrom = false;
        private bool _bIsProcType = false;
        private bool _bHasCheckboxColumnHint = false;
        private VirtualListRowCollection _lstRows;
        private bool _bMaintainSelection = true;
        /// <summary>
        /// Direction of _iSortColumnPrev, captured at the same moment.
        /// </summary>
        private enmSortDirection _SortDirectionPrev;
        /// <summary>
        /// Last row block built by OnCacheVirtualRows.
        /// </summary>
        private List<ListRow> lst;
        private DG.DB.ScrollableDataTypes _enmCursorType;

        private void DGeListView_ParentChanged(object sender, EventArgs e)
        {
            try
            {
                // Removing the handler before adding it keeps one subscription even when
                // ParentChanged fires several times on the same form.
                if (TopLevelControl is Form form)
                {
                    form.FormClosed -= new FormClosedEventHandler(DBListView_FormClosed);
                    form.FormClosed += new FormClosedEventHandler(DBListView_FormClosed);
                }
            }
            catch (Exception ex)
            {
                DGControlErrors.OnError(this, ex);
            }
        }


        /// <summary>
        /// Loads a list definition and resets the query state; call it before Refresh, because
        /// Refresh builds its SQL from the strings set here.
        /// </summary>
        public void SetListInfo(CoListDialog oDialogType)
        {
            this.ListDialog = oDialogType;
            // The where text and the procedure parameters are cleared here, so any SetQueryWhere
            // or ProcParams change must come after this call.
            _strQueryWhere = "";
            this.ProcParams.Reset();
            _strDialogType = oDialogType.DialogType;

            _strSelect = oDialogType.SQLSelect;
            _strFrom = oDialogType.SQLFrom;
            // For example "SELECT ID, Name" and "FROM Clients" give "SELECT ID, Name FROM
            // Clients".
            _strQuery = _strSelect + " " + _strFrom;
            this.SetQueryFromEx = oDialogType.SQLFromEx;

            // Columns are created after ListDialog is assigned and before the procedure flag is
            // read.
            SetListColumns();

            _bHasCheckboxColumnHint = oDialogType.HasCheckboxColumnHint;
            _bIsProcType = oDialogType.IsProcType;
            // Clearing the sort text here has no lasting effect, because RefreshListQuery rebuilds
            // the ORDER BY each time.
            _strOrderBy = "";

            if (_bIsProcType)
            {
                _strProcName = oDialogType.ProcName;
                // RefreshListQuery fills [@SortEx] with the current ordering; the caller fills
                // [@WHERE] through ProcParams.
                ProcParams.Append("0, [@SortEx], [@WHERE]");
            }
            else if (_strQuery.Trim().Length > 0)
            {
                // Parsing is skipped for blank query text; sorting and SelectRowByID rely on this
                // parse in query mode.
                _prs.Parse(_strQuery);
            }
            // Marks the query as new, so the next Refresh selects the first visible row instead of
            // the old selection.
            _bQueryIsNew = true;

            // Runs after all columns and query state are in place.
            Configure();
        }

        public string ColumnString
        {
            get
            {
                // Builds "text,alignment" pairs with 0 for left, 1 for right and 2 for center,
                // then cuts the trailing comma; columns "Name" (left) and "Amount" (right) give
                // "Name,0,Amount,1". The result is cached and returns null while no columns exist.
                if (string.IsNullOrEmpty(_sColumnString) && Columns.Count>0 )
                {
                    _sColumnString = "";
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        _sColumnString += Columns[i].Text + ",";
                        switch (Columns[i].TextAlign)
                        {
                            case HorizontalAlignment.Left:
                                _sColumnString += "0,";
                                break;
                            case HorizontalAlignment.Right:
                                _sColumnString += "1,";
                                break;
                            case HorizontalAlignment.Center:
                                _sColumnString += "2,";
                                break;
                        }
                    }
                    _sColumnString = _sColumnString.Substring(0, _sColumnString.Length - 1);
                }
                return _sColumnString;
            }
        }

        public string SQLSelect
        {
            get
            {
                return _strSelect;
            }
        }

        public string SQLFrom
        {
            get
            {
                return _strFrom;
            }
        }

        public string SQLFromEx
        {
            get
            {
                return _strQueryFromEx;
            }
        }

        /// <summary>
        /// Exposes the parse tree of the last non-empty query passed to SetListInfo.
        /// </summary>
        public QueryPart ListQueryObject {
          get {
            return _prs.oQuery;
          }
        }

        /// <summary>
        /// Write-only; the value is read back through SQLFromEx.
        /// </summary>
        public string SetQueryFromEx
        {
            set
            {
                _strQueryFromEx = value;
            }
        }

        /// <summary>
        /// Sets the where text for the next Refresh. Procedure lists reject it, because their
        /// filter travels in ProcParams. With bUseExtendedFrom, SQLFromEx is placed between the
        /// query and this text.
        /// </summary>
        public void SetQueryWhere(string sValue, bool bUseExtendedFrom)
        {
            if (_bIsProcType)
            {
                throw new ApplicationException("Use the ProcParams to supply all proc inputs.");
            }

            _strQueryWhere = sValue;
            _bUseExtendedFrom = bUseExtendedFrom;
        }

        private void DGeListView_RowChecked(object sender, RowCheckedEventArgs args)
        {
        }
        private void SetListColumns()
        {
            // Builds the list columns from the dialog definition set by SetListInfo.
            CoListDialogUtils.CreateColumnsOnList(this);
        }


        protected override bool SortList() 
        {
            // With no parsed select fields there is nothing to order by, so sorting is turned off
            // and the sort request is refused; nothing in this class turns it back on.
            if (!_bIsProcType && _prs.oQuery.selectPart.selectFields.Count == 0)
            {
                // The select is a single field 
                //  Turn off the ability to sort the list 
                _bSortingEnabled = false;
                return false;
            }
            // Re-runs the query so the new ORDER BY applies; an empty list is left alone.
            if (this.VirtualListSize > 0)
            {
                Refresh();
            }
            return true;
        }

        /// <summary>
        /// Returns the SQL the next Refresh would run, with the current where and sort, without
        /// executing it.
        /// </summary>
        public string GetListQuery()
        {
            RefreshListQuery();
            return _sq.getSQLString();
        }

        private void RefreshListQuery()
        {

            _sq.Reset();

            if (_bIsProcType)
            {
                // Fills the sort placeholder only when the parameter list has it, which
                // SetListInfo ensures for procedure lists.
                if (ProcParams.ContainsParam("@SortEx"))
                {
                    ProcParams.addString("@SortEx", GetOrderCriteria());
                }
                _sq.Append("EXEC " + _strQuery + this.ProcParams.getSQLString());
                return;
            }

            // Query mode always ends with an ORDER BY; the where text, and the extended FROM when
            // enabled, sit between the query and that clause.
            _strOrderBy = " ORDER BY " + GetOrderCriteria();
            if (_bUseExtendedFrom)
            {
                _sq.Append(_strQuery + " " + _strQueryFromEx + " " + _strQueryWhere + " " + _strOrderBy);
            }
            else
            {
                _sq.Append(_strQuery + " " + _strQueryWhere + " " + _strOrderBy);
            }
            return;
        }

        /// <summary>
        /// Builds the ORDER BY list: the current sort field, then the previously sorted field
        /// unless it names the same expression, then the first column as a last key. Data indexes
        /// are the sort indexes plus 1, because data column 0 is the ID. Example: current data
        /// index 3 descending and previous data index 1 ascending give "(f3) DESC, (f1) ASC ", and
        /// no third key is added, because index 1 is already present.
        /// </summary>
        private string GetOrderCriteria()
        {
            string strFinalString = "";

            int nSortDataIndex = -1;
            int nPrevSortDataIndex = -1;

            int nColumnIsHiddenOffset = 1; // The Tag Column 

            // -1 means no sort column, so the first column is used.
            if (_iSortColumn != -1)
            {
                nSortDataIndex = GetSortDataIndex(_iSortColumn) + nColumnIsHiddenOffset;
            }
            else
            {
                nSortDataIndex = GetSortDataIndex(0) + nColumnIsHiddenOffset;
            }

            string strCurrentOrderField = GetOrderField(nSortDataIndex, _SortDirection);
            
            string strPreviousOrderField = null;

            if (_iSortColumnPrev != -1)
            {
                nPrevSortDataIndex = GetSortDataIndex(_iSortColumnPrev) + nColumnIsHiddenOffset;
                strPreviousOrderField = GetOrderField(nPrevSortDataIndex, _SortDirectionPrev);
            }

            strFinalString = strCurrentOrderField.Trim();

            // The previous key is dropped when it names the same expression as the current key,
            // even if its direction differs.
            if (!string.IsNullOrEmpty(strPreviousOrderField) && !PrimaryAndSecondarySortFieldsAreSame(strCurrentOrderField, strPreviousOrderField))
            {
                if (strFinalString.Length > 0)
                {
                    strFinalString = strFinalString + ", " + strPreviousOrderField;
                }
                else
                {
                    strFinalString = strPreviousOrderField;
                }
            }


            // Falls back to the first column in ascending order when the current field gave no
            // expression (a NULL, a blank literal, or a literal with no alias) and there is no
            // previous key.
            if (strFinalString.Length == 0)
            {
                nSortDataIndex = GetSortDataIndex(0) + nColumnIsHiddenOffset;
                strFinalString = GetOrderField(nSortDataIndex, enmSortDirection.Ascending);
            }


            //Ticket 6454 
            //Add the first column in the query which is usually the primary data display column 
            //  /ID combo that we want to see being active so we can see the file reference 
            int primarySortDataIndex = GetSortDataIndex(0) + nColumnIsHiddenOffset;


            // The first column is added as a tie-breaker in the current direction, unless it is
            // already the current or previous key.
            if (nSortDataIndex != primarySortDataIndex && nPrevSortDataIndex != primarySortDataIndex)
            {
                string defaultExtraSortField = GetOrderField(primarySortDataIndex, _SortDirection);
                if(!String.IsNullOrEmpty(defaultExtraSortField))
                {
                    strFinalString = strFinalString + ", " + defaultExtraSortField;
                }
            }


            return strFinalString;
        }

        private bool PrimaryAndSecondarySortFieldsAreSame(string primarySortField, string secondarySortField)
        {
            /* GetOrderField may append the sort direction to one of the fields and not to the other,
             * so the fields are compared by what comes before the closing parenthesis.
             */
            string primarySortFieldName = primarySortField?.Split(')')[0] ?? "";
            string secondarySortFieldName = secondarySortField?.Split(')')[0] ?? "";
            return primarySortFieldName == secondarySortFieldName;
        }

        /// <summary>
        /// Returns one ORDER BY term, or "" when the column has no usable expression. A null
        /// direction gives no ASC or DESC; SelectRowByID relies on this to get bare expressions.
        /// </summary>
        private string GetOrderField(int dataIndex, enmSortDirection? sortDirection)
        {
            string returnValue = "";
            string strSortDirection = "";

            if (sortDirection == enmSortDirection.Ascending)
            {
                strSortDirection = " ASC ";
            }
            else if (sortDirection == enmSortDirection.Descending)
            {
                strSortDirection = " DESC ";
            }
            if (_bIsProcType)
            {
                // Procedures are sorted by ordinal position: data index 0 (the ID) becomes "1",
                // data index 2 becomes "3 ASC ".
                returnValue = (dataIndex + 1).ToString() + strSortDirection;
            }
            else
            {
                // Columns beyond the select list are mapped to an earlier column with the same
                // name before the lookup.
                dataIndex = GetEarliestIndexForQueryColumn(dataIndex);

                if (dataIndex < _prs.oQuery.selectPart.selectFields.Count )
                {
                    SelectField field = _prs.oQuery.selectPart.selectFields[dataIndex];
                    // NULL and blank literal fields cannot give a useful sort, so they yield "".
                    if (field.value != "NULL" && field.value.Replace("'","").Trim() != "")
                    {
                        switch (field.TokenType)
                        {
                            case "NumericLiteral":
                            case "StringLiteral":
                            case "BooleanLiteral":
                                // Literals are sorted by their alias, because sorting by a
                                // constant expression would not order the rows; a literal with no
                                // alias yields "".
                                if (!string.IsNullOrEmpty(field.name.Trim()))
                                {
                                    returnValue = "(" + field.name + ")" + strSortDirection;
                                }
                                break;
                            default:
                                // Other fields are sorted by their full expression in parentheses,
                                // such as "(c.Name) DESC ".
                                returnValue = "(" + field.value + ")" + strSortDirection;
                                break;
                        }
                    }
                }
            }
            return returnValue;
        }

        private int GetEarliestIndexForQueryColumn(int dataIndex)
        {
            // Indexes inside the select list are returned as they are.
            if (dataIndex < _prs.oQuery.selectPart.selectFields.Count)
            {
                return dataIndex;
            }

            // ColumnSettings has no ID column, so data index n is entry n - 1. The first entry in
            // the select range with the same ColumnName is found and shifted back by 1. Example:
            // with 5 select fields, index 7 reads entry 6; if entry 2 has the same name, 3 is
            // returned.
            ColumnInfo colInfo = (ColumnInfo)this.ListDialog.ColumnSettings[dataIndex - 1];

            for (int i = 0; i < _prs.oQuery.selectPart.selectFields.Count; i++)
            {
                if (colInfo.ColumnName == ((ColumnInfo)this.ListDialog.ColumnSettings[i]).ColumnName)
                {
                    return i + 1;
                }
            }

            // With no match the index is returned unchanged, so GetOrderField finds it outside the
            // list and yields "".
            return dataIndex;
        }

        protected override void OnSortColumnChanging(SortColumnChangingEventArgs args)
        {
            base.OnSortColumnChanging(args);

            // The secondary key changes only when another column is chosen; re-sorting the same
            // column keeps the older secondary key.
            if (args.iSortColumnNew != _iSortColumn)
            {
                _iSortColumnPrev = _iSortColumn;
                _SortDirectionPrev = _SortDirection;
            }
        }

        /// <summary>
        /// Closes the data source and removes the static connection handlers before base disposal;
        /// any exception is passed to DGControlErrors instead of being thrown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                CloseCursor();
                DG.DB.Connection.ConnectionSuspending -= new EventHandler(DB_ConnectionSuspending);
                DG.DB.Connection.ConnectionRefreshed -= new EventHandler(DB_ConnectionRefreshed);
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                DGControlErrors.OnError(this, ex);
            }
        }

        /// <summary>
        /// Builds one row on demand for the row collection's indexer by moving the source to index.
        /// Field 0 must hold a boxed int, because the unboxing cast throws for any other type.
        /// Fields 1 to Columns.Count become display text, and each carries the same ID tag. Returns
        /// null in query mode while the cursor is closed.
        /// </summary>
        private ListRow GetVirtualItem(int index)
        {
            if (_bIsProcType)
            {
                _rs.MoveTo(index);
                ListRow rv = new ListRowInternal(this);
                ((ListRowInternal)rv).Index = index;
                int tag = (int)_rs.FieldValue(0);
                rv.Tag = tag;

                for (int i = 1; i <= Columns.Count; i++)
                {
                    rv.Fields.Add(_rs.ForceFieldValueStringFormatted(i, ActiveCurrency.FormatProvider)).Tag = tag;
                }

                return rv;
            }
            else if (_cur != null && _cur.IsOpen)
            {
                _cur.ScrollTo(index);
                ListRow rv = new ListRowInternal(this);
                ((ListRowInternal)rv).Index = index;
                int tag = (int)_cur.FieldValue(0);
                rv.Tag = tag;

                for (int i = 1; i <= Columns.Count; i++)
                {
                    rv.Fields.Add(_cur.ForceFieldValueStringFormatted(i, ActiveCurrency.FormatProvider)).Tag = tag;
                }

                return rv;
            }
            else
                return null;
        }

        protected override List<ListRow> OnCacheVirtualRows(DGCacheVirtualRowsEventArgs e)
        {
            // Rows the base class already supplies are returned without touching the database.
            List<ListRow> plst = base.OnCacheVirtualRows(e);
            if (plst != null)
                return plst;

            try
            {
                if (_bIsProcType)
                {
                    lst = new List<ListRow>();
                    // The range is inclusive: StartIndex 10 and EndIndex 19 give 10 rows with
                    // Index 10 to 19.
                    int cnt = e.EndIndex - e.StartIndex + 1;
                    int curr = e.StartIndex;

                    for (int i = 0; i < cnt; i++)
                    {
                        _rs.MoveTo(curr);
                        ListRow item = new ListRowInternal(this);
                        ((ListRowInternal)item).Index = curr;
                        item.Tag = _rs.FieldValue(0);
                        lst.Add(item);

                        for (int j = 0; j < Columns.Count; j++)
                        {
                            // List column j reads data column j + 1, because data column 0 is the
                            // ID; unlike GetVirtualItem, the tag is kept as the raw object.
                            item.Fields.Add(_rs.ForceFieldValueStringFormatted(j + 1, Columns[j].FormatHint, ActiveCurrency.FormatProvider)).Tag = item.Tag;
                        }

                        curr++;

                    }

                    _iPrevStart = e.StartIndex;
                    _iPrevEnd = e.EndIndex;

                    return lst;

                }
                else
                {
                    if (_cur != null && _cur.IsOpen)
                    {
                        lst = new List<ListRow>();
                        int cnt = e.EndIndex - e.StartIndex + 1;
                        int curr = e.StartIndex;
                        for (int i = 0; i < cnt; i++)
                        {
                            _cur.ScrollTo(curr);
                            var item = new ListRowInternal(this)
                            {
                                Index = curr,
                                Tag = _cur.FieldValue(0),
                            };

                            lst.Add(item);

                            for (int j = 0; j < Columns.Count; j++)
                            {
                                // List columns with no matching cursor column are shown blank: a
                                // cursor with 4 columns (the ID plus 3) and 5 list columns fills
                                // columns 0 to 2 and leaves 3 and 4 empty.
                                var text = j < _cur.ColumnCount() - 1 ? _cur.ForceFieldValueStringFormatted(j + 1, Columns[j].FormatHint, ActiveCurrency.FormatProvider) : "";
                                item.Fields.Add(text).Tag = item.Tag;
                            }
                            curr++;

                        }

                        _iPrevStart = e.StartIndex;
                        _iPrevEnd = e.EndIndex;
                   }
                   // When the cursor is not open, lst is not rebuilt, so the list from the
                   // previous call (null before any) is returned.
                   return lst;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and null is returned, so no partial block is handed to the
                // list.
                DGControlErrors.OnError(this, ex);
                return null;
            }
        }

        /// <summary>
        /// Releases both data sources and sets both to null; a second call does nothing, and the
        /// next Refresh creates a new cursor.
        /// </summary>
        private void CloseCursor()
        {
            if (_cur != null)
            {
                _cur.Close();
                _cur.Dispose();
                _cur = null;
            }

            if (_rs != null)
            {
               Connection.CloseResults(_rs);
                _rs = null;
            }
        }

        private void DBListView_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Control.Dispose() runs the Dispose(bool) override above, so closing the form
                // also closes the cursor and removes the connection handlers.
                base.Dispose();
            }catch (Exception ex)
            {
                DGControlErrors.OnError(this, ex);
            }
        }

        #endregion

        #region Events and Event Triggers

        #region Event Definitions
        // Event Handler Delegates
        public delegate void SpecialKeyDownEventHandler(object sender, SpecialKeyDownEventArgs args);
        public delegate void RtButtonClickEventHandler(object sender, RtButtonClickEventArgs args);
        public delegate void QueryDetailsEventHandler(object sender, QueryDetailsEventArgs args);

        // Events
        public event System.EventHandler QueryStart;
        /// <summary>
        /// Refresh raises QueryStart and QueryComplete around the query, and Clear also raises
        /// QueryComplete.
        /// </summary>
        public event System.EventHandler QueryComplete;
        /// <summary>
        /// Raised for non-right clicks that land on a row and not on a column drag or resize.
        /// </summary>
        public event System.EventHandler ItemClick;
        public event System.EventHandler ItemDoubleClick;
        [System.Obsolete("This is not necessary anymore.  Use the regular KeyDown handler paradigms.  This event doesn't fire.")]
        public event SpecialKeyDownEventHandler SpecialKeyDown;
        /// <summary>
        /// Raised for every right click, with client coordinates, whether or not a row is under the
        /// mouse.
        /// </summary>
        public event RtButtonClickEventHandler RtButtonClick;
        /// <summary>
        /// Raised after each Refresh with the row count and elapsed time.
        /// </summary>
        public event QueryDetailsEventHandler QueryDetails;
        #endregion

        #region Event Arguments
        /// <summary>
        /// lCount is the VirtualListSize after the query, and fSeconds is the wall-clock time of
        /// executing and filling the list, in seconds.
        /// </summary>
        public class QueryDetailsEventArgs : EventArgs
        {
            public int lCount { get; set; }
            public float fSeconds { get; set; }

            public QueryDetailsEventArgs(int lCount, float fSeconds)
            {
                this.lCount = lCount;
                this.fSeconds = fSeconds;
            }
        }

        /// <summary>
        /// x and y are the client coordinates from the MouseEventArgs of the right click.
        /// </summary>
        public class RtButtonClickEventArgs : EventArgs
        {
            public int x { get; set; }
            public int y { get; set; }

            public RtButtonClickEventArgs(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        public class SpecialKeyDownEventArgs : EventArgs
        {
            public int lKey { get; set; }
            public int lFlags { get; set; }

            public SpecialKeyDownEventArgs(int lKey, int lFlags)
            {
                this.lKey = lKey;
                this.lFlags = lFlags;
            }
        }
        #endregion

        #region Event Triggers
        // Event Triggers
        protected virtual void OnQueryStart()
        {
            if (QueryStart != null) QueryStart(this, new EventArgs());
        }

        protected virtual void OnQueryComplete()
        {
            if (QueryComplete != null) QueryComplete(this, new EventArgs());
        }

        protected virtual void OnQueryDetails(QueryDetailsEventArgs args)
        {
            if (QueryDetails != null) QueryDetails(this, args);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // ItemDoubleClick needs a selection and a row under the current mouse position, so
            // double clicks on empty space below the rows are not reported.
            if (ItemDoubleClick != null)
            {
                if (SelectedRows.Count > 0)
                {
                    int i = this.GetRowIndexAt(this.PointToClient(System.Windows.Forms.Control.MousePosition).Y);
                    if (i >= 0)
                    {
                        ItemDoubleClick(this, e);
                    }
                }
            }
            base.OnDoubleClick(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // The base handler runs after the custom events for every button.
            if (e.Button == MouseButtons.Right)
            {
                if (RtButtonClick != null) RtButtonClick(this, new RtButtonClickEventArgs(e.X, e.Y));
            }
            // Clicks on a row
            else if (!ColMouseDown && !ColSizing)
            {
                // ColMouseDown and ColSizing are checked so header presses and column resizing are
                // not reported as row clicks.
                if (ItemClick != null)
                {
                    if (this.GetRowIndexAt(e.Location.Y) > -1)
                    {
                        ItemClick(this, e);
                    }
                }                     
            }
            
            base.OnMouseClick(e);

            
        }


        #endregion

        #region DB ListView Additions

        /// <summary>
        /// When true, Refresh restores the previously selected ID, or selects the first visible row
        /// for a new query; Refresh(int) turns it off for the length of its call.
        /// </summary>
        public bool MaintainSelection
        {
            get { return _bMaintainSelection; }
            set { _bMaintainSelection = value; }
        }


        public override void Clear()
        {
            // Raises QueryComplete after clearing, which listeners also receive at the end of
            // Refresh.
            base.Clear();
            OnQueryComplete();
        }

        /// <summary>
        /// After a reconnect both sources are disposed without being closed, because they belonged
        /// to the old connection; Refresh then re-runs the query on a new cursor.
        /// </summary>
        private void DB_ConnectionRefreshed(object sender, EventArgs e)
        {
            if (_cur != null)
            {
                _cur.Dispose();
                _cur = null;
            }
            if (_rs != null)
            {
                _rs.Dispose();
                _rs = null;
            }
            Refresh();
        }

        private void DB_ConnectionSuspending(object sender, EventArgs e)
        {
            // Releases the cursor and results before the connection is suspended.
            CloseCursor();
        }

        #endregion
        #endregion

        #region Additional Routines
        /// <summary>
        /// Row store for the virtual list: rows come from the database, so every add, insert,
        /// remove, clear, sort and keyed lookup throws NotImplementedException.
        /// </summary>
        public class VirtualListRowCollection : ListRowCollection
        {
            public VirtualListRowCollection(DBCustomVList parent) : base(parent) { }

            [Obsolete]
            public override void Add(ListRow it)
            {
                throw new NotImplementedException("Add is not supported with virtual lists.");
            }

            public override void Clear()
            {
                throw new NotImplementedException("Clear is not supported with virtual lists.");
            }

            [Obsolete]
            public override void Insert(int i, ListRow it)
            {
                throw new NotImplementedException("Insert is not supported with virtual lists.");
            }

            public override void Remove(ListRow it)
            {
                throw new NotImplementedException("Remove is not supported with virtual lists.");
            }

            public override void RemoveAt(int iIndex)
            {
                throw new NotImplementedException("RemoveAt is not supported with virtual lists.");
            }

            public override void Sort(IComparer<ListRow> comparer)
            {
                throw new NotImplementedException("Item sort is not supported with virtual lists.");
            }

            public override ListRow this[string ky]
            {
                get
                {
                    throw new NotImplementedException("Keyed access is not supported with virtual lists.");
                }
            }

            public virtual ListRow this[int index]
            {
                get
                {
                    // Each read builds a new ListRow by moving the data source, so two reads of
                    // the same index give two different objects.
                    return ((DBCustomVList)_parent).GetVirtualItem(index);
                }
            }


            public virtual int Count
            {
                get
                {
                    // Tracks the row count set by the last Refresh.
                    return _parent.VirtualListSize;
                }
            }

        }


        /// <summary>
        /// Refreshes and then selects iSelectID. MaintainSelection is off during the refresh so the
        /// old selection does not compete, and finally restores it even if the query throws; IDNull
        /// means no ID and gives a plain Refresh.
        /// </summary>
        public void Refresh(int iSelectID)
        {
            bool bMaintainSelectionSave = _bMaintainSelection;
            try
            {
                if (iSelectID != DG.DB.Utils.Basic.IDNull)
                {
                    _bMaintainSelection = false;
                }
                Refresh();

                if (iSelectID != DG.DB.Utils.Basic.IDNull)
                {
                    SelectRowByID(iSelectID);
                }

                return;

            }
            finally
            {
                _bMaintainSelection = bMaintainSelectionSave;
            }


        }

        /// <summary>
        /// Re-runs the query. The order is: remember the selection, clear, release old sources,
        /// build SQL, execute, size the list, reselect, then report; EndRefresh runs even when
        /// execution throws, and QueryDetails and QueryComplete are then skipped.
        /// </summary>
        public override void Refresh()
        {
            using (new CurrencyContext(this.ActiveCurrency))
            {
                _iPrevStart = 0;
                _iPrevEnd = 0;

                bool bIsNewQuery = _bQueryIsNew;

                // 0 means no row to restore; GetSelectedID also returns 0 when nothing is
                // selected.
                int iSelectID = 0;

                if (MaintainSelection && !bIsNewQuery)
                {
                    iSelectID = GetSelectedID();
                }


                // base.Clear is used because this class's Clear would raise QueryComplete before
                // the query has run.
                base.Clear();

                CloseCursor();
                if (!_bIsProcType)
                {
                    // Only query mode needs a cursor; procedure mode gets its Results from the
                    // execute call below.
                    _cur = GetCursorObject();
                }
                RefreshListQuery();

                _bQueryIsNew = false;

                OnQueryStart();

                BeginRefresh();

                System.DateTime dtStart = System.DateTime.Now;
                try
                {
                    if (_bIsProcType)
                    {
                        // The procedure runs once and the list size is the record count of its
                        // Results.
                        Connection.ExecuteSQLStringWithRs(_sq, out _rs);
                        VirtualListSize = _rs.RecordCount();
                    }
                    else
                    {
                        // Open runs the SQL and returns the row count, which becomes the list
                        // size.
                        VirtualListSize = _cur.Open(_sq);
                    }
                    base.Refresh();

                    if (MaintainSelection)
                    {
                        // A remembered ID is restored only for a re-run of the same query; a new
                        // query or no selection selects the first visible row.
                        if (iSelectID > 0 && !bIsNewQuery)
                        {
                            SelectRowByID(iSelectID);

                        }

                        else
                        {
                            SelectFirstVisibleListRow();
                        }
                    }
                }
                finally
                {
                    EndRefresh(); // Always called because of protected SetVirtualListSize 
                }

                DateTime dtComplete = System.DateTime.Now;

                // Elapsed milliseconds are turned into seconds, so 2500 ms is reported as 2.5.
                OnQueryDetails(new QueryDetailsEventArgs(VirtualListSize, (float)(dtComplete.Subtract(dtStart).TotalMilliseconds / 1000.0)));

                OnQueryComplete();

            }
        }
        #endregion

        #region Obsolescence - No longer used, kept for continued compilation

        /// <summary>
        /// Reads and writes the same cursor type as the "ListCursorType" setting; a change applies
        /// at the next Refresh.
        /// </summary>
        public ScrollableDataTypes DataCursorType
        {
            get { return _enmCursorType; }
            set { _enmCursorType = value; }
        }

        private IScrollableData GetCursorObject()
        {
            IScrollableData rs;

            // RowNumberCursor and any unlisted value give a FirehoseCursor; DBCursor gives a
            // ServerScrollingCursor and OffsetCursor gives a RownumScrollingCursor, both with a
            // PageSize of 500.
            switch (_enmCursorType)
            {
                case ScrollableDataTypes.RowNumberCursor:
                default:
                    rs = new FirehoseCursor();
                    break;
                case ScrollableDataTypes.DBCursor:
                    rs = new ServerScrollingCursor();
                    rs.PageSize = 500;
                    break;
                case ScrollableDataTypes.OffsetCursor:
                    rs = new RownumScrollingCursor();
                    rs.PageSize = 500;
                    break;
            }
            return rs;
        }



        /// <summary>
        /// Index of the first selected row, or -1 when nothing is selected.
        /// </summary>
        public int GetSelectedItemIndex()
        {
            if (SelectedRows.Count > 0)
                return SelectedRows[0].Index;
            else
                return -1;
        }

        /// <summary>
        /// Text of column Index in the first selected row, or "" when nothing is selected.
        /// </summary>
        public string GetSelectedColumnText(int Index)
        {
            if (SelectedRows.Count > 0)
                return GetFieldText(SelectedRows[0].Index, Index);
            else
                return "";
        }

        public int GetSelectionCount()
        {
            return SelectedRows.Count;
        }

        /// <summary>
        /// Joins the integer tags of all selected rows with commas: tags 5 and 9 build ",5,9", and
        /// the first comma is cut to give "5,9". Each tag must be a boxed int.
        /// </summary>
        public string GetSelectedItems()
        {
            string returnValue = "";
            if (SelectedRows.Count > 0)
            {
                foreach (ListRow selectedRow in SelectedRows)
                {
                    returnValue += "," + ((int)selectedRow.Tag).ToString();
                }
                return returnValue.Substring(1);
            }
            else
                return returnValue;  // Nothing selected, so return empty string
        }




        /// <summary>
        /// Returns the first selected row's integer tag, or 0 when nothing is selected or the tag
        /// is not an int.
        /// </summary>
        public int GetSelectedID()
        {
            if (SelectedRows.Count > 0)
            {
                try
                {
                    return (int)SelectedRows[0].Tag;

                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                // Nothing selected
                return 0;
            }
        }


        /// <summary>
        /// Selects the row with the specified ID and ensures that it is visible.
        /// </summary>
        /// <param name="iID">This is the ID of the row to select.</param>
        [System.Obsolete("Avoid using this if possible.")]
        public void SelectRowByID(int iID)
        {
            // Does nothing for ID 0 or an empty list. Single-select lists are cleared first, so a
            // failed search leaves nothing selected.
            if (iID == 0 || VirtualListSize == 0)
                return;

            if (MultiSelect == false)
                SelectedRows.Clear();

            ListRow newSelectedRow;

            // For performance reasons, do not go through all the rows manually.  
            // Instead, run a query in the database to determine the # of records between where you are now and the first record.  
            // Then, using that count, calculate the right row to change to

            if (VirtualListSize > 1500 && !_bIsProcType)
            {
                // The ID column (data index 0), the current sort column and data index 1 are all
                // taken as bare expressions with no direction, so they can be compared and used
                // inside predicates.
                string baseOrderField = GetOrderField(0, null);
                string primaryOrderField = GetOrderField(GetSortDataIndex(_iSortColumn) + 1, null); //Primary is based on Sort Column and Sort Direction, otherwise just use index 0
                string secondaryOrderField = GetOrderField(1, null);                
                // The FROM clause is cut out of _strQuery at the parser's offsets, so it matches
                // the text parsed in SetListInfo.
                string baseFromString = _strQuery.Substring(_prs.oQuery.fromPart.StartIndex, _prs.oQuery.fromPart.EndIndex - _prs.oQuery.fromPart.StartIndex);
                // In ascending order the rows before the target compare lower, and in descending
                // order higher.
                string primaryJoinCondition = _SortDirection == enmSortDirection.Ascending ? "<" : ">";
                string distinctFields = "";

                if (_bUseExtendedFrom)
                {
                    baseFromString = baseFromString + " " + _strQueryFromEx;

                    // DISTINCT is added to the count only with the extended FROM, when the parsed
                    // SELECT contains it.
                    if (_prs.oQuery.selectPart.selectCriteria.Contains("DISTINCT"))
                    {
                        distinctFields = " DISTINCT ";
                    }
                }

                string baseWhereString;

                if (string.IsNullOrEmpty( _strQueryWhere))
                {
                    baseWhereString = " WHERE (";
                }
                else
                {
                    string check = _strQueryWhere;
                    // A WHERE keyword is looked for only in the first 14 characters: "WHERE x = 1"
                    // becomes " WHERE ( x = 1) AND (". The bracket left open here is closed by the
                    // last piece of each count query.
                    int indexOfWhere = check.IndexOf("WHERE", 0, Math.Min(14, check.Length), StringComparison.InvariantCultureIgnoreCase);
                    if (indexOfWhere > -1)
                    {
                        check = check.Substring(indexOfWhere + 5);
                    }
                    baseWhereString = " WHERE (" + check + ") AND (";
                }



                // If we only have the primary field sorted, then don't query for joins involving the secondary 
                // sort because it is not relevant
                if (primaryOrderField == secondaryOrderField)
                {
                    // Primary column is sorted, so count primary fields that come before this record 
                    _sqCount.Reset();

                    // When the sort column is data index 1, the count is the number of rows whose
                    // value in that column compares before the target's; a TOP 1 subquery looks up
                    // the target's value by ID and converts it to VARCHAR.
                    _sqCount.Append(" SELECT COUNT(" + distinctFields + baseOrderField + ") " + baseFromString);
                    _sqCount.Append(baseWhereString + secondaryOrderField + " " + primaryJoinCondition);
                    _sqCount.Append(" (SELECT TOP 1 CONVERT(VARCHAR, " + secondaryOrderField + ") " + baseFromString + baseWhereString + baseOrderField + " = [@ID])))");
                    // The target ID is bound as an integer parameter for the subquery.
                    _sqCount.addInt("@ID", iID);
                }
                else
                {
                    string orderByColumn2 = "";
                    // With a secondary sort key, the count also needs the target's value in that
                    // column and its comparison direction.
                    bool bHasSortColumn2 = !(_iSortColumnPrev == -1);
                    string strSortColumn2Direction = "";
                    // Primary and secondary sort columns are different, so we need to check the
                    // corresponding records with the same primary, but then execute a secondary query
                    if (bHasSortColumn2)

                    {
                        orderByColumn2 = GetOrderField(GetSortDataIndex(_iSortColumnPrev) + 1, null);
                        strSortColumn2Direction = _SortDirectionPrev == enmSortDirection.Ascending ? "<" : ">";
                    }

                    Results SqlResults = null;
                    SQLString sql = new SQLString();
                    sql.Reset();
                    // Reads the target row's data-index-1 value (field 0), its current sort value
                    // (field 1) and, when a secondary key exists, that value (field 2);
                    // [@OrderFieldTwo] is inserted as raw text, either ", <expression>" or
                    // nothing.
                    sql.Append("SELECT " + secondaryOrderField + ", " + primaryOrderField + "[@OrderFieldTwo] " + baseFromString + baseWhereString + baseOrderField + " = [@ID])");
                    sql.addInt("@ID", iID);
                    if (!string.IsNullOrEmpty(orderByColumn2))
                    {
                      sql.addPreparedString("@OrderFieldTwo", ", " + orderByColumn2 );
                    }
                    else
                    {
                      sql.addPreparedString("@OrderFieldTwo", "" );
                    }

                    string orderByColumn1Value = "";

                    object orderByColumn1;
                    object orderByColumn2Value = null;

                    // If this lookup fails, the results are closed and the method returns without
                    // scrolling or selecting.
                    if (Connection.ExecuteSQLStringWithRs(sql, out SqlResults))
                    {
                        // The data-index-1 value is kept as text and later bound as a string
                        // parameter for the final tie-break.
                        orderByColumn1Value = SqlResults.FieldValue(0).ToString();
                        orderByColumn1 = SqlResults.FieldValue(1);

                        if (bHasSortColumn2)
                        {
                            orderByColumn2Value = SqlResults.FieldValue(2);

                        }


                        // With no secondary key, orderByColumn2Value stays null, which is not
                        // DBNull, so the second flag is false.
                        bool orderByColumn1IsDBNull = orderByColumn1 is DBNull;
                        bool orderByColumn2IsDBNull = orderByColumn2Value is DBNull;

                        string orderBy1EqualsExpression = "";
                        string orderBy2EqualsExpression = "";

                        // SQL equality never matches NULL, so a NULL target value is matched with
                        // IS NULL.
                        if (orderByColumn1IsDBNull)
                        {
                            orderBy1EqualsExpression = primaryOrderField + "  IS NULL AND ";
                        }
                        else
                        {
                            orderBy1EqualsExpression = primaryOrderField + "  = [@OrderByColumnValue] AND ";
                        }

                        if (bHasSortColumn2)
                        {
                            if (orderByColumn2IsDBNull)
                            {
                                orderBy2EqualsExpression = orderByColumn2 + "  IS NULL AND ";
                            }
                            else
                            {
                                orderBy2EqualsExpression = orderByColumn2 + "  = [@OrderByColumn2Value] AND ";
                            }
                        }

                        _sqCount.Reset();
                        _sqCount.Append(" SELECT COUNT(" + distinctFields + baseOrderField + ") " + baseFromString);
                        _sqCount.Append(baseWhereString);

                        // SQL Server sorts NULLs first in ascending order. A NULL target therefore
                        // has every non-NULL row before it when descending, and no rows from this
                        // clause when ascending ("1=0").
                        if (orderByColumn1IsDBNull)
                        {
                            if (_SortDirection == enmSortDirection.Descending)
                            {
                                _sqCount.Append("(" + primaryOrderField + " IS NOT NULL)");
                            }
                            else
                            {
                                _sqCount.Append("(1=0)");
                            }
                        }
                        else
                        {
                            // Counts rows with a lower current-sort value (higher when
                            // descending), plus NULL rows in ascending order, where they sort
                            // first.
                            _sqCount.Append("(" + primaryOrderField + " " + primaryJoinCondition + " [@OrderByColumnValue]");
                            if (_SortDirection == enmSortDirection.Ascending)
                            {
                                _sqCount.Append( " OR  " + primaryOrderField + " IS NULL");
                            }

                            _sqCount.Append(")");
                            
                        }

                        // We need one clause to find all matching primary records where the secondary value comes before this record 
                        // We need two more to find the records either parent or sibiling with a later primary record
                        if (bHasSortColumn2)
                        {
                            // Rows with the same current-sort value are then ranked by the
                            // secondary key, with the same NULL handling in that key's direction;
                            // a NULL target in ascending order adds nothing.
                            if (orderByColumn2IsDBNull)
                            {
                                if (_SortDirectionPrev == enmSortDirection.Descending)
                                {
                                    _sqCount.Append(" OR (" + orderBy1EqualsExpression + orderByColumn2
                                        + " IS NOT NULL)");
                                }
                            }
                            else
                            {
                                _sqCount.Append(" OR (" + orderBy1EqualsExpression + " (" + orderByColumn2
                                        + " " + strSortColumn2Direction + " [@OrderByColumn2Value]");

                                if (_SortDirectionPrev == enmSortDirection.Ascending)
                                {
                                    _sqCount.Append( " OR  "  + orderByColumn2 + " IS NULL");
                                }

                                _sqCount.Append("))");
                            }

                        }


                        // The last clause counts rows that tie on the current key and the
                        // secondary key but come earlier by data index 1. Its final bracket closes
                        // the one opened by baseWhereString.
                        _sqCount.Append(" OR (");
                        _sqCount.Append(orderBy1EqualsExpression);
                        _sqCount.Append(orderBy2EqualsExpression);
                        _sqCount.Append(secondaryOrderField + " " + primaryJoinCondition + " [@PrimaryColumnValue])");
                        _sqCount.Append(")");

                        // We must add our query values later or else it would mess up the string concat for the other query values

                        if (!orderByColumn1IsDBNull)
                        {
                            // The target's current-sort value is bound with a parameter type
                            // chosen from its runtime type.
                            AddQueryValue(_sqCount, "@OrderByColumnValue", orderByColumn1);
                        }

                        if (bHasSortColumn2 && !orderByColumn2IsDBNull)
                        {
                            AddQueryValue(_sqCount, "@OrderByColumn2Value", orderByColumn2Value);
                        }

                        _sqCount.addString("@PrimaryColumnValue", orderByColumn1Value);

                    }
                    else
                    {
                        Connection.CloseResults(SqlResults);
                        return;
                    }

                    // The lookup results are released once the count query has been built.
                    Connection.CloseResults(SqlResults);
                }

                string sqlString = _sqCount.getSQLString();

                // This should fire off one query to determine our scroll 
                if (!string.IsNullOrEmpty(sqlString))
                {
                    // The count is the target's zero-based position: 742 rows before it put it at
                    // index 742, so scrolling there loads its row block.
                    int iRowsBeforeThisOne = Connection.GetSingleDBValueInt(sqlString);
                    VScrollTo(iRowsBeforeThisOne);
                }
                else
                {
                    // An empty count query raises ApplicationException naming the ID.
                    throw new ApplicationException("ID is " + iID.ToString() + " and we can't select by it.");
                }
            }

            //Now lets see if we can find this in the virtual list & select it.
            newSelectedRow = this.FindRow((ListRow cmp) => { return (int)cmp.Tag == iID; },
                (_bIsProcType || VirtualListSize <= 1500) ? -1 : 3);

            // FindRow compares integer tags with the ID; a match is selected and scrolled into
            // view.
            if (newSelectedRow != null)
            {
                newSelectedRow.Selected = true;
                VScrollTo(newSelectedRow.Index);
                return;
            }

            return;
        }

        /// <summary>
        /// Binds a value with a type taken from its runtime type: DateTime, double and int as
        /// themselves, decimal as double (12.50m becomes 12.5), bool as bool, and anything else as
        /// its ToString text, so a long 5 becomes "5".
        /// </summary>
        private void AddQueryValue(SQLString sq, string sQueryFieldKey, object oFieldValue)
        {
            if (oFieldValue is DateTime)
            {
                _sqCount.addDateTime(sQueryFieldKey, (DateTime)oFieldValue);
                return;
            }
            if (oFieldValue is double)
            {
                _sqCount.addDouble(sQueryFieldKey, (Double)oFieldValue);
                return;
            }
            if (oFieldValue is decimal)
            {
                _sqCount.addDouble(sQueryFieldKey, Convert.ToDouble(oFieldValue));
                return;
            }
            if (oFieldValue is int)
            {
                _sqCount.addInt(sQueryFieldKey, (Int32)oFieldValue);
                return;
            }
            if (oFieldValue is bool)
            {
              _sqCount.addBool(sQueryFieldKey, (bool)oFieldValue);
              return;
            }
            _sqCount.addString(sQueryFieldKey, oFieldValue.ToString());
        }

        public void SetQueryTimeout(int iQueryTimeout)
        {
            throw new NotImplementedException("SetQueryTimeout is not implemented.");
        }

        public void SetSelectIsProcName()
        {
            throw new NotImplementedException("SetSelectIsProcName is not implemented.");
        }

        public void UseClientCursor()
        {
            throw new NotImplementedException("UseClientCursor is not implemented.");
        }

        public void AllowNegativeIDs(bool bValue)
        {
            //Not needed for .Net Code, so we can just silently eat it.
        }

        #endregion

        public string ToolTipText { get; set; }

        public void SetConnectionInfo(string serverName, string userID, string password, string database)
        {

        }
        private object _OcxState;

        public object OcxState
        {
            get { return _OcxState; }
            set { _OcxState = value; }
        }
        /// <summary>
        /// BeginInit and EndInit are empty, so designer initialization has no effect on this
        /// control.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }


    }
}
