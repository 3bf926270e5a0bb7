/*
 * Holds the row, column and field types behind the list and the collection that hosts rows by
 * name. A row's Selected and Checked setters keep the parent's SelectedRows and CheckedRows in
 * step, while those collections set row flags through SetSelectedDontAlterCollection and
 * SetCheckedDontAlterCollection so the setters are not re-entered. ListColumnCollection keeps two
 * orders of the same columns: its own list gives each column's data position, which indexes row
 * fields, and OrderedColumns gives the display order that painting walks. ListRowCollection maps
 * row names to positions through mutable holders and renumbers rows after every insert, removal or
 * sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DG.DB.Utils;
using eci.stg.common;
using DG.Common.Utils.Format;

namespace DG.Controls.CustomLists
{
    public partial class CustomVList : Control
    {

        #region LIST ROW

        /// <summary>
        /// One row of the list, tied to its parent list for repaints, selection and check
        /// bookkeeping.
        /// </summary>
        protected internal class ListRowInternal : ListRow
        {
            private readonly CustomVList _oParentList;

            /// <summary>
            /// Raw flags; the public setters add the bookkeeping and events.
            /// </summary>
            protected bool _bSelected;
            protected bool _bChecked;
            [Obsolete("Use Index instead")]
            protected int _iIndex;
            [Obsolete("Use Tag instead")]
            protected object _oTag;

            /// <summary>
            /// Fields are stored by column data position.
            /// </summary>
            private readonly ListFieldCollection _oFields;

            public ListRowInternal(CustomVList oParentList)
            {
                this._oParentList = oParentList;
                this._oFields = new ListFieldCollection(this);
            }

            public CustomVList ParentList
            {
                get
                {
                    return _oParentList;
                }
            }

            /// <summary>
            /// Set by OnPaint each time the row is drawn; Empty until then.
            /// </summary>
            public Rectangle RowBounds
            {
                get; internal set;
            }

            /// <summary>
            /// Used only by the parent's collections, which already handle the list membership.
            /// </summary>
            internal void SetSelectedDontAlterCollection(bool bSelected)
            {
                this._bSelected = bSelected;
            }

            [Obsolete("Use Name instead")]
            protected string _sName = "";

            /// <summary>
            /// Changing the value keeps SelectedRows in step. Outside protected blocks it also
            /// repaints the row and raises SelectedIndexChanged; assigning the current value does
            /// nothing.
            /// </summary>
            public virtual bool Selected
            {
                get { return _bSelected; }
                set
                {
                    if (value != this._bSelected)
                    {
                        // The flag is set before any Clear, and Clear only resets rows already in
                        // the list, so this row stays selected.
                        this._bSelected = value;
                        if (this._bSelected)
                        {
                            if (_oParentList.SelectedRows.Contains(this) == false)
                            {
                                // Without MultiSelect, selecting a row first clears every other
                                // selection.
                                if (_oParentList.MultiSelect == false)
                                {
                                    _oParentList.SelectedRows.Clear();
                                }
                                _oParentList.SelectedRows.Add(this);
                            }
                            // The selected row becomes the list's focus row for key navigation.
                            _oParentList._iCurrentIndex = this.Index;
                        }
                        else
                        {
                            if (_oParentList.SelectedRows.Contains(this))
                            {
                                _oParentList.SelectedRows.Remove(this);
                            }
                        }

                        if (!_oParentList.ProtectedStateChange)
                        {
                            this.Invalidate();
                            _oParentList.OnSelectedIndexChanged();
                        }
                    }
                }
            }

           /// <summary>
           /// The row band moved to x 0, widened by the check width and grown 2 pixels up and down.
           /// For example, (0,50,300,15) with check width 10 gives (0,48,310,19). An unpainted row
           /// gives Empty.
           /// </summary>
           internal Rectangle InvalidationBounds
            {
                get
                {
                    Rectangle rcBounds = RowBounds;
                    if (rcBounds.IsEmpty == false)
                    {
                        rcBounds.Location = new Point(0, rcBounds.Y);
                        rcBounds.Size = new Size(rcBounds.Width + _oParentList._iCheckBoxWidth, rcBounds.Height);
                        rcBounds.Inflate(0, 2);
                    }
                    return rcBounds;
                }
            }

            internal void Invalidate()
            {
                Rectangle rc = this.InvalidationBounds;

                if (rc.IsEmpty == false)
                {
                    _oParentList.Invalidate(rc);
                }
                else
                {
                    // A row that has never been painted repaints the whole control.
                    _oParentList.Invalidate();
                }
            }

            internal void SetCheckedDontAlterCollection(bool bChecked)
            {
                this._bChecked = bChecked;
            }

            /// <summary>
            /// An inactive row refuses to become checked. Outside protected blocks RowCheck fires
            /// first, and whatever NewValue holds afterwards is stored. CheckedRows is then
            /// updated, RowChecked fires and the row is repainted. Assigning the current value
            /// still raises both events.
            /// </summary>
            public virtual bool Checked
            {
                get { return _bChecked; }
                set
                {
                    if (Active == false & value == true)
                        return;

                    if (!_oParentList.ProtectedStateChange)
                    {
                        RowCheckEventArgs eCheck = new RowCheckEventArgs(this.Index, value, _bChecked);
                        _oParentList.OnRowCheck(eCheck);
                        _bChecked = eCheck.NewValue;
                    }
                    else
                    {
                        _bChecked = value;
                    }

                    // The collection is synced with the stored state, which a RowCheck handler may
                    // have changed.
                    if (_bChecked)
                    {
                        if (_oParentList.CheckedRows.Contains(this) == false)
                        {
                            _oParentList.CheckedRows.Add(this);
                        }
                    }
                    else
                    {
                        if (_oParentList.CheckedRows.Contains(this))
                        {
                            _oParentList.CheckedRows.Remove(this);
                        }
                    }

                    if (!_oParentList.ProtectedStateChange)
                    {
                        _oParentList.OnRowChecked(new RowCheckedEventArgs(this.Index));
                        this.Invalidate();
                    }
                }
            }

            /// <summary>
            /// Virtual position of the row, set by the row collection or, for filler rows, by
            /// OnPaint.
            /// </summary>
            public virtual int Index
            {
                get { return _iIndex; }
                protected internal set { _iIndex = value; }
            }

            /// <summary>
            /// Key under which ListRowCollection finds the row.
            /// </summary>
            public virtual string Name
            {
                get { return _sName; }
                protected internal set { _sName = value; }
            }

            public virtual object Tag
            {
                get
                {
                    return this._oTag;
                }
                set
                {
                    this._oTag = value;
                }
            }

            /// <summary>
            /// These setters are write-only and apply only to fields that already exist; fields
            /// added later keep their own defaults.
            /// </summary>
            public Color ForeColor
            {
                set
                {
                    foreach (ListField it in Fields)
                    {
                        it.ForeColor = value;
                    }
                }
            }

            public Color BackColor
            {
                set
                {
                    foreach (ListField it in Fields)
                    {
                        it.BackColor = value;
                    }
                }
            }

            public virtual Font Font
            {
                set
                {
                    foreach (ListField it in Fields)
                    {
                        it.Font = value;
                    }
                }
            }

            /// <summary>
            /// Scrolls so that the row is at the bottom of the view.
            /// </summary>
            public void EnsureVisible()
            {
                _oParentList.VScrollTo(this.Index);
            }

            public virtual ListFieldCollection Fields
            {
                get
                {
                    return this._oFields;
                }
            }

            bool _active = true;

            /// <summary>
            /// This denotes that the current row is to have a state of "Inactive"
            /// </summary>
            public bool Active
            {
                get
                {
                    return _active;
                }
                set
                {
                    // Making a row inactive unchecks it through the Checked setter, with its
                    // events; making it active again does not check it.
                    _active = value;
                    if (!_active)
                        Checked = false;
                }
            }
        }

        #endregion LIST ROW

        #region LIST COLUMN

        /// <summary>
        /// Drop marker shown on a header during a column drag.
        /// </summary>
        internal enum ColumnIndicator
        {
            Default = 0,
            InsertLeft,
            InsertRight
        }

        /// <summary>
        /// The base list order gives each column's data position, which indexes row fields;
        /// OrderedColumns holds the display order that painting walks. Each column's DisplayIndex
        /// is its position in OrderedColumns.
        /// </summary>
        public class ListColumnCollection : List<ListColumn>
        {
            /// <summary>
            /// Must contain the same columns as the base list; every member here updates both.
            /// </summary>
            internal List<ListColumnInternal> OrderedColumns = new List<ListColumnInternal>();

            /// <summary>
            /// Throws for a display index outside the list.
            /// </summary>
            public ListColumn GetColumnByDisplayIndex(int lDisplayIndex)
            {
                return OrderedColumns[lDisplayIndex];
            }

            public new void Clear()
            {
                base.Clear();

                OrderedColumns.Clear();
            }
            /// <summary>
            /// Appends to both orders, so the new column is last in data and in display. The column
            /// must be a ListColumnInternal.
            /// </summary>
            [Obsolete]
            public new void Add(ListColumn col)
            {
                base.Add(col);
                this.OrderedColumns.Add(((ListColumnInternal)col));
            }

            public ListColumn Add(String sText, int iWidth, HorizontalAlignment Align)
            {
                // New columns start with an unset sort type. Since the column is appended to both
                // lists, its display index equals its data position: with 3 existing columns both
                // become 3.
                ListColumnInternal it = new ListColumnInternal(this) { Text = sText, Width = iWidth, TextAlign = Align, Tag = enmSortTypes.lvSortUnset };
                this.Add(it);
                // Ensures automatic display order correctlyness.
                it.SetCorrectDisplayIndex(it.Index);
                return it;
            }

            /// <summary>
            /// These overloads default to width 50 and left alignment.
            /// </summary>
            public ListColumn Add(String sText)
            {
                return this.Add(sText, 50, HorizontalAlignment.Left);
            }

            public ListColumn Add(String sText, HorizontalAlignment Align)
            {
                return this.Add(sText, 50, Align);
            }

            public ListColumn Add(String sText, int iWidth)
            {
                return this.Add(sText, iWidth, HorizontalAlignment.Left);
            }
            /// <summary>
            /// Inserts at position i in both orders, then renumbers every display index, so the
            /// column lands at display position i even after earlier reordering.
            /// </summary>
            [Obsolete]
            public new void Insert(int i, ListColumn col)
            {
                base.Insert(i, col);
                this.OrderedColumns.Insert(i, (ListColumnInternal)col);
                for (int iDisplay = 0; iDisplay < this.OrderedColumns.Count; iDisplay++)
                {
                    this.OrderedColumns[iDisplay].SetCorrectDisplayIndex(iDisplay);
                }
            }

            public ListColumn Insert(int i, String sText, int iWidth, HorizontalAlignment Align)
            {
                ListColumnInternal it = new ListColumnInternal(this) { Text = sText, Width = iWidth, TextAlign = Align, Tag = enmSortTypes.lvSortUnset };
                this.Insert(i, it);
                // Ensures automatic display order correctlyness.
                it.SetCorrectDisplayIndex(it.Index);
                return it;
            }

            public ListColumn Insert(int i, String sText)
            {
                return this.Insert(i, sText, 50, HorizontalAlignment.Left);
            }

            public ListColumn Insert(int i, String sText, int iWidth)
            {
                return this.Insert(i, sText, iWidth, HorizontalAlignment.Left);
            }

            /// <summary>
            /// After removal, the column that followed the removed one in display order takes over
            /// its display index. That assignment goes through the DisplayIndex setter, which
            /// renumbers every column. For example, displays 0..3 with display 1 removed become
            /// 0..2. Data positions shift by themselves, because Index is computed on demand.
            /// </summary>
            public new void Remove(ListColumn col)
            {
                ListColumn it = null;
                if (col.DisplayIndex < this.OrderedColumns.Count - 1)
                {
                    it = GetColumnByDisplayIndex(col.DisplayIndex + 1);
                }
                this.OrderedColumns.Remove((ListColumnInternal)col);
                base.Remove(col);
                if (it != null)
                {
                    it.DisplayIndex = col.DisplayIndex;
                }
            }

            /// <summary>
            /// iIndex is a data position.
            /// </summary>
            public new void RemoveAt(int iIndex)
            {
                this.Remove(base[iIndex]);
            }
        }

        /// <summary>
        /// A column, with header bounds from the last paint and the drop marker used during drags.
        /// </summary>
        protected internal class ListColumnInternal : ListColumn
        {
            internal ColumnIndicator Indicator;
            internal Rectangle Bounds;
            /// <summary>
            /// ListColumnCollection that this object is a part of, to control syncing of the indexes of the collection contents.
            /// </summary>
            private readonly ListColumnCollection _oColumns;

            internal ListColumnInternal(ListColumnCollection oColumns)
            {
                _oColumns = oColumns;
            }


            private int _iDisplayIndex;

            /// <summary>
            /// Sets the stored number without moving the column; callers keep it equal to the
            /// position in OrderedColumns.
            /// </summary>
            internal void SetCorrectDisplayIndex(int iDisplayIndex)
            {
                this._iDisplayIndex = iDisplayIndex;
            }

            /// <summary>
            /// Moves the column within OrderedColumns and renumbers all of them; the same value or
            /// one out of range is ignored. For example, order [A,B,C,D] with C.DisplayIndex = 0
            /// becomes [C,A,B,D].
            /// </summary>
            public int DisplayIndex
            {
                get
                {
                    return this._iDisplayIndex;
                }

                set
                {
                    if (_iDisplayIndex != value && value >= 0 && value < this._oColumns.Count)
                    {
                        this._oColumns.OrderedColumns.Remove(this);
                        this._oColumns.OrderedColumns.Insert(value, this);
                        for (int i = 0; i < this._oColumns.OrderedColumns.Count; i++)
                        {
                            this._oColumns.OrderedColumns[i].SetCorrectDisplayIndex(i);
                        }
                    }
                }
            }

            /// <summary>
            /// Data position of the column in its collection, found by search on every read; -1
            /// without a collection.
            /// </summary>
            public int Index
            {
                get
                {
                    if (_oColumns != null)
                        return _oColumns.IndexOf(this);
                    return -1;
                }
                internal set
                {
                    // Moving goes through the collection's own Remove and Insert, which also
                    // places the column at display position value.
                    if (value != _oColumns.IndexOf(this))
                    {
                        _oColumns.Remove(this);
                        _oColumns.Insert(value, this);
                    }
                }
            }
            [Obsolete("Use Tag instead")]
            protected object _oTag;

            public String Text { get; set; }

            public virtual object Tag
            {
                get
                {
                    return this._oTag;
                }
                set
                {
                    this._oTag = value;
                }
            }

            public int Width { get; set; }

            public HorizontalAlignment TextAlign { get; set; }

            public DataFormatHint FormatHint { get; set; }
        }

        #endregion LIST COLUMN

        #region LIST FIELD

        /// <summary>
        /// A row's fields, indexed by column data position.
        /// </summary>
        public class ListFieldCollection : List<ListField>
        {
            private readonly ListRowInternal _oParentRow;

            protected internal ListFieldCollection(ListRow ParentRow)
            {
                this._oParentRow = ((ListRowInternal)ParentRow);
            }
            /// <summary>
            /// The field must be a ListFieldInternal; its parent row is not checked.
            /// </summary>
            [Obsolete]
            public new void Add(ListField col)
            {
                ListFieldInternal it = ((ListFieldInternal)col);
                base.Add(it);
            }

            /// <summary>
            /// Creates a field tied to this row; setting Text works out its draw text at once.
            /// </summary>
            public ListField Add(string s)
            {
                ListFieldInternal col = new ListFieldInternal(_oParentRow);
                col.Text = s;
                this.Add(col);
                return col;
            }

            public void AddRange(String[] subs)
            {
                foreach (string it in subs)
                {
                    this.Add(it);
                }
            }

            /// <summary>
            /// Finds the field under x using header bounds from the last paint; null outside every
            /// column or past this row's fields.
            /// </summary>
            public ListField GetFieldAt(int x)
            {
                int iSubIndex = _oParentRow.ParentList.GetColumnIndexAt(x);
                if (iSubIndex >= 0 && iSubIndex < this.Count)
                {
                    return this[iSubIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// One cell of a row, holding raw text, the text that is drawn, and optional colours, font
        /// and image.
        /// </summary>
        protected internal class ListFieldInternal : ListField
        {
            private readonly ListRow _oParentRow;
            [Obsolete("Use Tag instead")]
            protected object _oTag;
            private Font _font;
            private string _sText = "";

            /// <summary>
            /// Text as painted, derived from Text each time it is set.
            /// </summary>
            public string DrawText { get; private set; } = "";

            /// <summary>
            /// Key into the list's ImageList; empty means no image.
            /// </summary>
            public string ImageKey { get; set;} = "";

            /// <summary>
            /// Empty means the default colour for the row's state.
            /// </summary>
            public Color ForeColor { get; set;} = Color.Empty;

            public Color BackColor { get; set; } = Color.Empty;

            public ListFieldInternal(ListRowInternal oParentRow)
            {
                this._oParentRow = oParentRow;
            }

            public ListRow ParentRow
            {
                get
                {
                    return _oParentRow;
                }
            }

            public Rectangle Bounds
            {
                get; internal set;
            }

            /// <summary>
            /// Stores the raw text and recomputes the draw text.
            /// </summary>
            public String Text
            {
                get
                {
                    return _sText;
                }
                set
                {
                    _sText = value;
                    SetDrawTextAndInvalidateRowIfChanged(value);
                }
            }

            /// <summary>
            /// Null or whitespace-only text draws as nothing. Otherwise, unless PreserveWhitespace
            /// is set, each run of whitespace, including tabs and line breaks, becomes one space:
            /// "a\t\tb\nc" draws as "a b c". Changing PreserveWhitespace later has no effect until
            /// Text is set again.
            /// </summary>
            private void SetDrawTextAndInvalidateRowIfChanged(string text)
            {
                var drawText = text;

                if (string.IsNullOrWhiteSpace(drawText))
                {
                    drawText = "";
                }
                else if (!PreserveWhitespace)
                {
                    drawText = Regex.Replace(drawText, @"\s+", " ");
                }

                // The row is repainted only when the drawn text changes and no protected block is
                // running.
                if (DrawText != drawText)
                {
                    DrawText = drawText;

                    var parentRow = (ListRowInternal)_oParentRow;
                    if (!parentRow.ParentList.ProtectedStateChange)
                    {
                        parentRow.Invalidate();
                    }
                }
            }

            public virtual object Tag
            {
                get
                {
                    return this._oTag;
                }
                set
                {
                    this._oTag = value;
                }
            }

            public Font Font
            {
                get
                {
                    // Falls back to the list's font when no font was set.
                    return _font ?? _oParentRow.ParentList.Font;
                }
                set
                {
                    _font = value;
                }
            }

            public bool PreserveWhitespace { get; set; }
        }

        #endregion LIST FIELD

        #region LIST ROW COLLECTION

        /// <summary>
        /// Rows kept in order, with a name-to-position map. Bulk range operations are blocked,
        /// since only the single-row members keep Index and the map in step.
        /// </summary>
        public class ListRowCollection : List<ListRow>
        {
            protected CustomVList _parent;

            private readonly Dictionary<string, IndexHolder> _dctKeyMap = new Dictionary<string, IndexHolder>();

            /// <summary>
            /// A mutable box, so positions can be updated in place without re-adding keys.
            /// </summary>
            private sealed class IndexHolder
            {
                public int Index { get; set; }
            }

            internal ListRowCollection(CustomVList parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// Returns null for an unknown key.
            /// </summary>
            public virtual ListRow this[string ky]
            {
                get
                {
                    if (_dctKeyMap.ContainsKey(ky))
                    {
                        return base[_dctKeyMap[ky].Index];
                    }
                    return null;
                }
            }

            /// <summary>
            /// Quietly clears selection and checks before the rows go, then resets the parent list.
            /// </summary>
            public new virtual void Clear()
            {
                if (_parent != null)
                {
                    _parent.ClearSelectedAndChecked(false);
                }
                _dctKeyMap.Clear();
                base.Clear();

                if (_parent != null)
                {
                    _parent.Clear();
                }
            }
            /// <summary>
            /// This is an expensive function, be careful using this.
            /// </summary>
            /// <param name="comparer"></param>
            public new virtual void Sort(IComparer<ListRow> comparer)
            {
                // Rebuilds the map by looking up each key through the row's old Index before
                // renumbering. For example, A at 0 with key "a" and B at 1 with key "b", sorted to
                // [B,A], give "b"→0 and "a"→1. Two holders with the same position make
                // Dictionary.Add throw.
                base.Sort(comparer);
                Dictionary<Int32, string> dctKeyMapReindexed = new Dictionary<Int32, string>();
                foreach (KeyValuePair<string, IndexHolder> map in _dctKeyMap)
                {
                    dctKeyMapReindexed.Add(map.Value.Index, map.Key);
                }
                for (int i = 0; i < base.Count; i++)
                {
                    if (dctKeyMapReindexed.ContainsKey(base[i].Index))
                    {
                        _dctKeyMap[dctKeyMapReindexed[base[i].Index]].Index = i;
                    }
                    ((ListRowInternal)base[i]).Index = i;
                }
            }

            /// <summary>
            /// Renumbers rows from the given position to the end and moves their keys with them.
            /// </summary>
            private void CleanupIndexes(int iStartingWith)
            {
                // Cleanup Indexes
                ListRowInternal it = null;
                for (int i = iStartingWith; i < this.Count; i++)
                {
                    it = (ListRowInternal)base[i];
                    it.Index = i;
                    if (_dctKeyMap.ContainsKey(it.Name))
                    {
                        _dctKeyMap[it.Name].Index = i;
                    }
                }
            }

            /// <summary>
            /// Sets the row's index, registers its name if not already present, inserts it,
            /// renumbers the rows after it and repaints. VirtualListSize is not changed here.
            /// </summary>
            [Obsolete]
            public new virtual void Insert(int i, ListRow it)
            {
                ListRowInternal rc = (ListRowInternal)it;
                rc.Index = i;

                if (_dctKeyMap.ContainsKey(it.Name) == false)
                {
                    IndexHolder h = new IndexHolder() { Index = i };
                    _dctKeyMap.Add(it.Name, h);
                }

                base.Insert(i, rc);

                CleanupIndexes(i);

                _parent.Invalidate();
            }

            /// <summary>
            /// Inserts an unnamed row.
            /// </summary>
            public virtual ListRow Insert(int i)
            {
                ListRowInternal it = new ListRowInternal(_parent);
                this.Insert(i, it);
                return it;
            }

            /// <summary>
            /// An empty key falls back to an unnamed insert. A duplicate key makes Dictionary.Add
            /// throw before anything is inserted.
            /// </summary>
            public virtual ListRow Insert(int i, string ky, int negone)
            {
                if (string.IsNullOrEmpty(ky))
                {
                    return this.Insert(i);
                }
                ListRowInternal it = new ListRowInternal(_parent) { Name = ky };
                IndexHolder h = new IndexHolder() { Index = i };
                _dctKeyMap.Add(ky, h);
                this.Insert(i, it);
                return it;
            }
            /// <summary>
            /// Appends with Index equal to the previous count and repaints the row, or the whole
            /// control if it has never been painted; no name is registered.
            /// </summary>
            [Obsolete]
            public new virtual void Add(ListRow it)
            {
                ListRowInternal rc = ((ListRowInternal)it);
                rc.Index = this.Count;

                base.Add(rc);

                rc.Invalidate();
            }

            public virtual ListRow Add()
            {
                ListRowInternal it = new ListRowInternal(_parent);
                this.Add(it);
                return it;
            }

            /// <summary>
            /// A duplicate key throws before the row is appended.
            /// </summary>
            public virtual ListRow Add(string ky, int negone)
            {
                if (string.IsNullOrEmpty(ky))
                {
                    return this.Add();
                }
                ListRowInternal it = new ListRowInternal(_parent) { Name = ky };
                IndexHolder h = new IndexHolder() { Index = Count };
                _dctKeyMap.Add(ky, h);
                this.Add(it);
                return it;
            }

            /// <summary>
            /// These range operations always throw NotImplementedException.
            /// </summary>
            public new void AddRange(IEnumerable<ListRow> col)
            {
                throw new NotImplementedException("AddRange not available.");
            }

            public new void InsertRange(int iIndex, IEnumerable<ListRow> col)
            {
                throw new NotImplementedException("InsertRange not available.");
            }

            public void RemoveAll()
            {
                throw new NotImplementedException("RemoveAll not available.");
            }

            public new void RemoveRange(int iIndex, int iCount)
            {
                throw new NotImplementedException("RemoveRange not available.");
            }

            /// <summary>
            /// Takes the row out of the selection and checked collections, the list and the map. It
            /// then renumbers from the row's old position, drops the cached rows so the next sync
            /// refetches, sets VirtualListSize to the new count, which recomputes the scrollbars,
            /// and repaints.
            /// </summary>
            public new virtual void Remove(ListRow it)
            {
                if (_parent.SelectedRows.Contains(it))
                {
                    _parent.SelectedRows.Remove(it);
                    it.Selected = false;
                }
                if (_parent.CheckedRows.Contains(it))
                {
                    _parent.CheckedRows.Remove(it);
                }
                base.Remove(it);

                if (_dctKeyMap.ContainsKey(it.Name))
                {
                    _dctKeyMap.Remove(it.Name);
                }
                CleanupIndexes(it.Index);

                _parent.ClearCachedRows(true);
                _parent.VirtualListSize = this.Count;
                _parent.Invalidate();
            }

            /// <summary>
            /// iIndex is a list position.
            /// </summary>
            public new virtual void RemoveAt(int iIndex)
            {
                this.Remove(base[iIndex]);
            }
        }
        #endregion LIST ROW COLLECTION CLASS
    }
}
