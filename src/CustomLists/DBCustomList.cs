/*
 * Fills a database-backed list control from a query or stored procedure and keeps its selection
 * across reloads. SetListInfo, SetQueryWhere, SetQueryString and ProcParams store the query
 * pieces, and GetListQuery joins them into one SQL string. Refresh runs that SQL (or an assigned
 * query, which takes precedence), rebuilds the rows through AddItems and SetRowDataFromRS, and
 * sets column sort types from the result. It then restores the selection and raises QueryStart,
 * QueryDetails and QueryComplete around the load. Each row keeps its integer ID from result column
 * 0, which the selection helpers read back.
 */
using DG.DB;
using DG.DB.Utils;
using DG.DB.Utils.ControlBL;
using DG.EA.UI;
using DG.Utils.Conversion;
using eci.stg.common;
using System;
using System.Windows.Forms;

namespace DG.Controls.CustomLists
{
    public class DBCustomList : CustomList
    {
        /// <summary>
        /// Carries the row count and elapsed seconds of a refresh to QueryDetails handlers.
        /// </summary>
        public class QueryDetailsEventArgs : EventArgs
        {

            public QueryDetailsEventArgs(int lCount, float fSeconds)
            {
                this.lCount = lCount;
                this.fSeconds = fSeconds;
            }
            public int lCount { get; set; }
            public float fSeconds { get; set; }
        }

        private string _strQuery = "";
        private string _strQueryWhere = "";
        private string _strQueryFromEx = "";
        private string _strDialogType;
        private bool _bUseExtendedFrom;
        private string _strProcName = "";
        private string _strAssignedQuery = "";
        /// <summary>
        /// Stays true until Refresh runs a query, so the first load after new query settings does
        /// not try to restore the old selection.
        /// </summary>
        private bool _bQueryIsNew = true;
        /// <summary>
        /// For procedure-type lists these become the argument list after "EXEC", and SetListInfo
        /// resets them.
        /// </summary>
        public SQLString ProcParams { get; set; } = new SQLString();
        private bool _bIsProcType;
        private bool _bHasCheckboxColumnHint;
        private bool _bColumnSortTypesSet;

        public void SetQueryString(string strQueryString)
        {
            // A non-empty assigned query overrides GetListQuery in Refresh, and SetListInfo does
            // not clear it.
            _strAssignedQuery = strQueryString;
            _bQueryIsNew = true;
        }

        public void SetListInfo(CoListDialog oDlgType)
        {
            // Clears leftover parameters and the WHERE text so a new dialog type starts from only
            // its own query.
            ProcParams.Reset();
            _strQueryWhere = "";
            _strDialogType = oDlgType.DialogType;
            // For procedure-type lists this same text is what GetListQuery places after "EXEC".
            _strQuery = oDlgType.SQLSelect + " " + oDlgType.SQLFrom;
            SetQueryFromEx = oDlgType.SQLFromEx;  
            SetListColumns(oDlgType);
            _bIsProcType = oDlgType.IsProcType;
            _bHasCheckboxColumnHint = oDlgType.HasCheckboxColumnHint;
            _strProcName = oDlgType.ProcName;          
            _bQueryIsNew = true;
        }

        public string SetQueryFromEx
        {
            set
            {
                _strQueryFromEx = value;
            }
        }

        public void SetQueryWhere(string sValue, bool bUseExtendedFrom)
        {
            // Procedure lists take every input through ProcParams, so a WHERE clause is refused
            // rather than ignored.
            if (_bIsProcType)
            {
                throw new ApplicationException("Use the ProcParams to supply all proc inputs.");
            }
            _strQueryWhere = sValue;
            _bUseExtendedFrom = bUseExtendedFrom;
        }

        public void SetListColumns(CoListDialog oDlgType)
        {
            CoListDialogUtils.CreateColumnsOnList(this, oDlgType);
        }

        public event EventHandler QueryStart;

        protected virtual void OnQueryStart()
        {
            if (QueryStart != null)
                QueryStart(this, new EventArgs());
        }

        public event EventHandler QueryComplete;

        protected virtual void OnQueryComplete()
        {
            if (QueryComplete != null)
                QueryComplete(this, new EventArgs());
        }

        public delegate void QueryDetailsEventHandler(object sender, QueryDetailsEventArgs args);
        public event QueryDetailsEventHandler QueryDetails;
        protected virtual void OnQueryDetails(QueryDetailsEventArgs args)
        {
            if (QueryDetails != null)
                QueryDetails(this, args);
        }

        private bool _bMaintainSelection = true;
        public bool MaintainSelection
        {
            get { return _bMaintainSelection; }
            set { _bMaintainSelection = value; }
        }

        public string GetListQuery()
        {
            if (_bIsProcType)
            {
                // Only a procedure that already declares @SortEx gets "2 ASC" for it.
                if (ProcParams.ContainsParam("@SortEx")) ProcParams.addString("@SortEx", "2 ASC");
                return "EXEC " + _strQuery + " " + ProcParams.getSQLString();
            }
            else
            {
                // The extended FROM text is placed only when the last SetQueryWhere call asked for
                // it.
                if (_bUseExtendedFrom)
                    return _strQuery + " " + _strQueryFromEx + " " + _strQueryWhere;
                else
                    return _strQuery + " " + _strQueryWhere;
            }
        }
        private void AddItems(Results rs)
        {
            // Sorting is switched off while rows are added and restored in finally even if reading
            // fails; Refresh calls ReSort afterwards.
            bool bSortSaved = EnableSorting;
            EnableSorting = false;
            try
            {
                while (rs.HasMoreRecords())
                {
                    SetRowDataFromRS(rs, -1);
                    rs.MoveNext();
                }

            }
            finally
            {
                this.EnableSorting = bSortSaved;
            }
        }

      

        /// <summary>
        /// Writes one result row into the list, adding a new row when iIndex is -1 or overwriting
        /// that row otherwise. Column 0 is always the row ID, stored as the row key and Tag. Column
        /// 1 is a bool check state when CheckBoxes is on, or the first shown field. If it is named
        /// CheckColumnText, that column is skipped and column 2 is shown instead.
        /// </summary>
        private void SetRowDataFromRS(Results rs, int iIndex)
        {
            int iId;
            string strField;
            bool bChecked = false;
            ListRow oListRow;
            iId = rs.FieldValueInt(0);
            int iFieldCounter = 1;
            strField = "";
            int iCheckboxHiddenColumn = 0;
            if ((CheckBoxes && (rs.FieldType(iFieldCounter) == typeof(bool))))
            {
                strField = "";
                bChecked = rs.FieldValueBool(iFieldCounter++);
            }
            //when the first column ( ex. type/status/state) click on it should not select line.
            else if (rs.FieldName(iFieldCounter) != CheckColumnText)
                strField = rs.ForceFieldValueStringFormatted(iFieldCounter++, ActiveCurrency.FormatProvider);
            else
            {
                strField = rs.ForceFieldValueStringFormatted(++iFieldCounter, ActiveCurrency.FormatProvider);
                iFieldCounter++;
                if (_bHasCheckboxColumnHint)
                {
                    iCheckboxHiddenColumn = 1;
                }
            }

            if (iIndex > -1)
                SetRowForUpdate(iIndex);
            else
                RowAdd(General.IDToKey(iId));
            FieldAdd(strField);

            int iColumnCount = Columns.Count;
            if (_bHasCheckboxColumnHint)
                iColumnCount += 1;
            // Example: CheckBoxes off, no hint, 3 columns, ordinary column 1: iFieldCounter is 2
            // and the loop runs to below 4, reading columns 2 and 3 after column 1, so 3 fields in
            // all.
            iCheckboxHiddenColumn += CheckBoxes ? 0 : 1;
            for (int iCol = iFieldCounter; iCol < iColumnCount + iCheckboxHiddenColumn; iCol++)
            {
                FieldAdd(rs.ForceFieldValueStringFormatted(iCol, ActiveCurrency.FormatProvider));
            }
            oListRow = RowCommit();
            // Only a true check state is written, so an updated row that was already checked stays
            // checked.
            if (bChecked) oListRow.Checked = bChecked;
            oListRow.Tag = iId;
        }

        public override void Clear()
        {
            base.Clear();
            // Listeners see an emptied list as a finished query, so counts or buttons bound to
            // QueryComplete update.
            OnQueryComplete();
        }

        /// <summary>
        /// Turns off MaintainSelection during the reload so Refresh does not select a row itself,
        /// then selects iSelectID. The saved flag is restored in finally even when Refresh throws.
        /// </summary>
        public void Refresh(int iSelectID)
        {
            bool bMaintainSelectionSave = _bMaintainSelection;
            try
            {
                if (iSelectID != Basic.IDNull) _bMaintainSelection = false;
                this.Refresh();
                if (iSelectID != Basic.IDNull) SelectRowByID(iSelectID);

            }
            finally
            {
                _bMaintainSelection = bMaintainSelectionSave;
            }
        }
        public override void Refresh()
        {
            using (new CurrencyContext(this.ActiveCurrency))
            {
                string strSQL = string.Empty;
                Results rs = null;
                // Read before _bQueryIsNew is cleared below, so the whole refresh uses the state
                // it started with.
                bool queryIsNew = _bQueryIsNew;
                int iSelectedID = 0;
                // GetSelectedID gives 0 unless exactly one row is selected, and then no old row is
                // reselected later.
                if (MaintainSelection && !queryIsNew) iSelectedID = GetSelectedID();
                OnQueryStart();
                BeginRefresh();
                DateTime dtQueryCommence = System.DateTime.Now;
                try
                {
                    if (_strAssignedQuery.Length == 0)
                    {
                        strSQL = GetListQuery();
                    }
                    else strSQL = _strAssignedQuery;
                    _bQueryIsNew = false;
                    // An empty query leaves the current rows in place and runs no database call.
                    if (strSQL.Length > 0)
                    {
                        Rows.Clear();
                        if (Connection.GetResults(strSQL, out rs))
                        {
                            // Passing true recomputes sort types on every load, since a new query
                            // may change column types.
                            SetColumnSortTypes(rs, true);
                            AddItems(rs);
                        }
                        this.ReSort();
                    }
                    base.Refresh();
                    if (MaintainSelection)
                    {
                        // With no saved ID, or after a new query, the first visible row is
                        // selected instead.
                        if ((iSelectedID > 0) & (!queryIsNew))
                            SelectRowByID(iSelectedID);
                        else SelectFirstVisibleListRow();
                    }
                }
                finally
                {
                    // This is called whether or not GetResults succeeded or the rows were read, so
                    // rs may still be null here.
                    Connection.CloseResults(rs);
                    EndRefresh();
                }
                DateTime dtQueryEnds = System.DateTime.Now;
                // Elapsed time is in seconds, e.g. 1500 ms becomes 1.5. This and QueryComplete are
                // skipped if the refresh throws, because they follow the finally block.
                OnQueryDetails(new QueryDetailsEventArgs(Rows.Count, (float)(dtQueryEnds.Subtract(dtQueryCommence).TotalMilliseconds / 1000.0)));
                OnQueryComplete();
            }
        }
        [Obsolete("Avoid using this in new code.")]
        public void RefreshLineItem(int iIndex, string strWhere)
        {

            string strSQL = string.Empty;
            Results rs = null;
            strSQL = GetListQuery();
            if (strSQL.Length > 0)
            {
                // Any "where" in the lowercased text, wherever it appears, makes the filter be
                // joined with AND instead of WHERE.
                if (strSQL.ToLower().IndexOf("where") >= 0)
                {
                    strWhere = " AND " + strWhere;
                }
                else
                    strWhere = " WHERE " + strWhere;
                try
                {
                    // When GetResults fails, the row at iIndex is removed.
                    if (Connection.GetResults(strSQL + strWhere, out rs))
                    {
                        SetRowDataFromRS(rs, iIndex);
                        rs.MoveNext();
                    }
                    else
                        Rows.RemoveAt(iIndex);
                }
                finally
                {
                    Connection.CloseResults(rs);
                }
            }
        }

        public int GetSelectedItemIndex()
        {
            if (SelectedRows.Count == 1)
                return SelectedRows[0].Index;
            else
                return -1;
        }

        public string GetSelectedColumnText(int Index)
        {
            if (SelectedRows.Count == 1)
                return GetFieldText(SelectedRows[0].Index, Index);
            else
                return "";
        }

        /// <summary>
        /// Joins the integer Tags of the selected rows, e.g. Tags 5 and 9 give ",5,9" and then
        /// "5,9". With no selection it returns an empty string.
        /// </summary>
        public string GetSelectedItems()
        {
            string sItems;

            sItems = "";
            if (SelectedRows.Count > 0)
            {
                foreach (ListRow r in SelectedRows)
                {
                    sItems += "," + ((int)r.Tag).ToString();
                }

                return sItems.Substring(1);
            }
            else
                return sItems;
        }

        public int GetSelectedID()
        {
            if (SelectedRows.Count == 1)
            {
                // The ID is read from the row key that SetRowDataFromRS built with
                // General.IDToKey.
                return General.KeyToID(SelectedRows[0].Name);
            }
            else
                return 0;
        }

        [Obsolete("Avoid using this if possible.")]
        public void SelectRowByID(int iID)
        {
            // IDs of zero or below are ignored, matching the 0 that GetSelectedID returns for no
            // single selection.
            if (iID <= 0) return;
            if (!MultiSelect)
                SelectedRows.Clear();
            // Searches by Tag, which SetRowDataFromRS sets to the row's integer ID.
            ListRow oListRow = base.FindRow(new CustomVList.FindCriteriaUnOrdered(cmp => { return (int)cmp.Tag == iID; }));
            if (oListRow != null)
            {
                oListRow.Selected = true;
                VScrollTo(oListRow.Index);
            }                 

        }

        private void SetColumnSortTypes(Results rs)
        {
            SetColumnSortTypes(rs, false);
        }

        private void SetColumnSortTypes(Results rs, bool bReset)
        {
            // Without bReset the types are set only once, on the first call.
            if (!_bColumnSortTypesSet | bReset)
            {
                // Skips result column 0, the ID, and also column 1 when CheckBoxes is on and there
                // are at least two more result columns than list columns. Example: 5 result
                // columns and 3 list columns with CheckBoxes gives a start of 2, so list column 0
                // takes result column 2's type.
                int ColStart = CheckBoxes && rs.ColumnCount() - this.Columns.Count > 1 ? 2 : 1;
                for (int iCounter = 0; iCounter < this.Columns.Count; iCounter++)
                    this.Columns[iCounter].Tag = Utils.ConvertSortTypes(rs.ColumnType(iCounter + ColStart));
                _bColumnSortTypesSet = true;
            }

        }

    }
}
