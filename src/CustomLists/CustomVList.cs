/*
 * Draws a virtual-mode list and handles its input. The control asks its host, through the
 * CacheVirtualRows event, for only the rows in view, passes the result through each active
 * extension's filter, and keeps it in CachedRows. OnPaint draws those rows, fills the rest of the
 * view with blank rows, and then draws the header strip over them. PrepareScrollbars works out
 * _iLineHeight, _iDrawableWidth and _iDrawableHeight, and UpdateCache reads them, so the geometry
 * must be prepared before the cache is synced. Mouse and keyboard handlers change the SelectedRows
 * and CheckedRows collections, resize and reorder columns, and sort. ProtectedStateChange turns
 * off per-row repaints and events while many rows change at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DG.Controls;
using DG.Controls.CustomLists;
using DG.Common.Utils.Drawing;
using DG.DB.Utils;
using DG.DB.Utils.ControlBL;
using DG.Records;
using DG.DB.Records.SecurityBL;
using eci.stg.common;
using eci.stg.common.currency;
using eci.stg.common.currency.models;
using eci.stg.common.currency.ports;
using eci.stg.ui.currency.models;

namespace DG.Controls.CustomLists
{
	public partial class CustomVList : Control, ICurrencyChangedEventSubscriber
	{
		#region Properties

		/// <summary>
		/// A value of -1 turns the check off. Any other value is passed, together with the owning
		/// form, to FieldLevelSecurity.IsUserAuthorized each time the control becomes visible at
		/// run time, and the control hides itself if that call returns false.
		/// </summary>
		[Category("RightToView"), Description("Required security right to view this control")]
		public long RightToView { get; set; }

		/// <summary>
		/// Backing store for CurrencyType. It is compared with DEFAULT_CURRENCY_TYPE to tell
		/// whether a currency type has already been assigned.
		/// </summary>
		private CurrencyType _CurrencyType { get; set; }
		private const CurrencyType DEFAULT_CURRENCY_TYPE = CurrencyType.Unknown;

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Description("Type of currency values within control")]
		public CurrencyType CurrencyType
		{
			get { return _CurrencyType; }
			set
			{
				// At run time the type can be set only once: after it holds anything other than
				// Unknown, a second assignment throws. The designer may assign it any number of
				// times.
				if (!DesignMode && _CurrencyType != DEFAULT_CURRENCY_TYPE)
				{
					throw new InvalidOperationException("CurrencyType cannot be changed more than once.");
				}
				_CurrencyType = value;
				// The binder is created only at run time and only for a known type, and the
				// control passes itself as the subscriber. Dispose unbinds it.
				if (!DesignMode && _CurrencyType != DEFAULT_CURRENCY_TYPE)
				{
					_CurrencyChangedEventBinder = new CurrencyChangedEventBinder(this);
				}
			}
		}

		/// <summary>
		/// Null until a known CurrencyType is set at run time. Dispose unbinds it only when it is
		/// not null.
		/// </summary>
		private CurrencyChangedEventBinder _CurrencyChangedEventBinder;

		#endregion Properties

		#region Enumerations

		/// <summary>
		/// BAR shades even-indexed rows with an alternate colour (GetBarBackColor). LINE draws a
		/// light line under each unselected row (OnDrawRow). NONE does neither.
		/// </summary>
		public enum RowDrawingStyles
		{
			NONE = 0,
			BAR = 1,
			LINE = 2
		}

		/// <summary>
		/// LINE draws a vertical separator at the right edge of every field (OnDrawField).
		/// </summary>
		public enum ColumnDrawingStyles
		{
			NONE = 0,
			LINE = 1
		}

		#endregion Enumerations

		/// <summary>
		/// Pixel height of one data row and of the header. PrepareScrollbars recomputes it as
		/// Font.Height + LinePad, so 14 holds only until the first preparation.
		/// </summary>
		private int _iLineHeight = 14;
		/// <summary>
		/// Width of the check area plus the sum of all column widths. It decides whether the
		/// horizontal scrollbar is shown.
		/// </summary>
		private int _iLineWidth = 0;
		/// <summary>
		/// Width and height of DisplayRectangle less any visible scrollbar. UpdateCache, FindRow
		/// and the paging keys divide the height by _iLineHeight to get the page size.
		/// </summary>
		private int _iDrawableWidth = 0;
		private int _iDrawableHeight = 0;
		/// <summary>
		/// Pixel height of all rows plus one line for the header.
		/// </summary>
		private int _iDataHeight = 0;
		/// <summary>
		/// Inclusive range of virtual row indexes held in CachedRows, so CachedRows[i] is row
		/// _iVisibleStartIndex + i. A value of -1 means nothing has been cached yet.
		/// </summary>
		private int _iVisibleStartIndex = -1;
		private int _iVisibleEndIndex = -1;
		/// <summary>
		/// Row count reported by the host. Set it through VirtualListSize so that the scrollbars
		/// are recomputed; InitializeValues writes the field directly.
		/// </summary>
		private int _iVirtualListSize = 0;

		/// <summary>
		/// Tags pushed on _stkEventFiring while the matching event is being raised.
		/// </summary>
		private enum enmEvents
		{
			None,
			RowCheck,
			RowChecked,
			ColumnClick,
			SelectedIndexChanged,
			RowDrag,
		}

		/// <summary>
		/// Guards against re-entry: each On* raiser refuses to fire its event while its own tag is
		/// on top. The constructor pushes None as a permanent bottom entry, so Peek never runs on
		/// an empty stack.
		/// </summary>
		private readonly Stack<enmEvents> _stkEventFiring = new Stack<enmEvents>();

		/// <summary>
		/// Horizontal and vertical scrollbar values saved by PushScrollLocation, as (Key, Value)
		/// pairs.
		/// </summary>
		private readonly Stack<KeyValuePair<int, int>> _stScrollValues = new Stack<KeyValuePair<int, int>>();

		private bool _bColSizing = false;
		private bool _bColMouseDown = false;
		private bool _bRowDragging = false;
		private bool _bRowMouseDown = false;
		private bool _bEnableHotRowTracking = false;
		/// <summary>
		/// Horizontal distance between the mouse and the left edge of the header being dragged. It
		/// keeps the floating header at the same grab point while it follows the mouse.
		/// </summary>
		private int _iDragColumnMouseOffset = 0;

		/// <summary>
		/// Where the last button press landed. Column-drag and row-drag thresholds are measured
		/// from here.
		/// </summary>
		private Point _ptMouseDown = new Point(0, 0);
		/// <summary>
		/// Mouse position at the previous move, used to erase the floating header from where it was
		/// last drawn. Point.Empty means there is nothing to erase.
		/// </summary>
		private Point _ptMouseMovePrev = new Point(0, 0);
		/// <summary>
		/// Holds at most one column, the one currently showing an insert-left or insert-right
		/// marker during a header drag.
		/// </summary>
		private readonly List<ListColumn> IndicatedColumns = new List<ListColumn>();
		/// <summary>
		/// The header being dragged; only its first entry is used for repaint areas.
		/// </summary>
		private readonly List<ListColumn> DraggingColumns = new List<ListColumn>();

		/// <summary>
		/// Index of the column and row under the mouse; -1 means none.
		/// </summary>
		private int _iHotColumnIndex = -1;
		private int _iHotRowIndex = -1;
		/// <summary>
		/// Width of the check glyph area. OnPaint recomputes it from CheckColumnText with a minimum
		/// of 10, and it is used for the check hit-test and for row invalidation widths.
		/// </summary>
		private int _iCheckBoxWidth = 8;
		/// <summary>
		/// Padding added on each side of the check glyph, so the check column is _iCheckBoxWidth +
		/// 12 pixels wide.
		/// </summary>
		private readonly int _iCheckBoxBuffer = 6;
		/// <summary>
		/// Pixels the mouse must travel horizontally before a header drag begins; also the margin
		/// added around the floating header when it is repainted.
		/// </summary>
		private readonly int _iMoveSensitivity = 10;

		/// <summary>
		/// False until PrepareScrollbars has finished once with a non-empty area. InitializeValues
		/// sets it back to false.
		/// </summary>
		private bool _bPrepared = false;

		/// <summary>
		/// Row objects for the visible range only. Null means the next UpdateCache must fetch, even
		/// if the range has not changed.
		/// </summary>
		private List<ListRow> CachedRows = null;

		/// <summary>
		/// While true, the row Selected and Checked setters skip their own repaint and events, and
		/// both row collections skip the repaint in Clear. Callers set it in try/finally blocks.
		/// </summary>
		protected bool ProtectedStateChange = false;

		/// <summary>
		/// True only during BeginRefresh's synchronous paint, so that an empty list shows
		/// RefreshMessage.
		/// </summary>
		protected bool _bRefreshingNow = false;
		private bool _bReadOnly;

		/// <summary>
		/// Sentinels returned by the row hit-tests: -1 for the header line, -2 for a point outside
		/// every row.
		/// </summary>
		public const int RowIndex_Columns = -1;
		public const int RowIndex_Error = -2;

		private readonly VScrollBar _vsc;
		private readonly HScrollBar _hsc;

		/// <summary>
		/// Collects wheel deltas smaller than one notch until a full notch has built up.
		/// </summary>
		private int _iMouseWheelDelta = 0;

		/// <summary>
		/// Anchor row for keyboard Shift selection.
		/// </summary>
		private int _iStartIndex = 0;
		/// <summary>
		/// Focus row moved by the keyboard; a row's Selected setter also sets it.
		/// </summary>
		private int _iCurrentIndex = 0;

		protected bool _bSortingEnabled = false;
		protected enmSortDirection _SortDirection = enmSortDirection.Ascending;

		/// <summary>
		/// Time of the last printable key, used to decide whether type-ahead keys belong to the
		/// same search.
		/// </summary>
		private DateTime dtLastKey = DateTime.Now;
		/// <summary>
		/// Keys typed in the current type-ahead burst.
		/// </summary>
		private readonly List<KeyPressEventArgs> _lstSearchKeys = new List<KeyPressEventArgs>();

		/// <summary>
		/// Last value computed by DisplayRectangle.
		/// </summary>
		private Rectangle _insideClientRectangle;
		/// <summary>
		/// Anchor for mouse Shift-click ranges; -1 until the first Shift-click after a plain click.
		/// </summary>
		private int iShiftStartIndex = -1;

		private bool _bMultiSelect = false;
		/// <summary>
		/// These fields still back EmptyMessage, RefreshMessage and CheckBoxes.
		/// </summary>
		[Obsolete("Use EmptyMessage instead")]
		protected string _sEmptyMessage = "";
		[Obsolete("Use RefreshMessage instead")]
		protected string _sRefreshMessage = "";

		[Obsolete("Use CheckBoxes instead")]
		protected bool _bCheckBoxes = false;

		public ListColumnCollection Columns { get; set; } = new ListColumnCollection();
		/// <summary>
		/// Extra pixels added to the font height for each row.
		/// </summary>
		public int LinePad { get; set; } = 2;
		public bool AllowColumnReorder { get; set; } = true;
		/// <summary>
		/// When true, UpdateCache moves the selected or checked state from old row objects to
		/// freshly fetched objects with the same Index.
		/// </summary>
		public bool CacheSelected { get; set; } = true;
		public bool CacheChecked { get; set; } = true;
		public ImageList ImageList { get; set; } = new ImageList();
		public string CheckColumnText { get; set; } = "";

		public BorderStyle BorderStyle { get; set; } = BorderStyle.Fixed3D;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RowDrawingStyles RowDrawingStyle { get; set; } = RowDrawingStyles.LINE;

		/// <summary>
		/// Position of the sort column in Columns; -1 means unsorted.
		/// </summary>
		protected int _iSortColumn = -1;

		/// <summary>
		/// The None tag and both scrollbars must exist before InitializeValues and PerformLayout
		/// run, because OnLayout calls PrepareScrollbars. Both bars start hidden; PrepareScrollbars
		/// shows them only when content overflows.
		/// </summary>
		public CustomVList()
		{
			// Makes the control focusable without acting as a container, so it receives keyboard
			// input itself.
			SetStyle(ControlStyles.ContainerControl, false);
			SetStyle(ControlStyles.Selectable, true);

			DoubleBuffered = true;

			BackColor = SystemColors.Window;

			_stkEventFiring.Clear();
			_stkEventFiring.Push(enmEvents.None);

			// The scrollbars are docked child controls, so they sit inside ClientRectangle;
			// PrepareScrollbars subtracts their size from the drawable area. The horizontal bar
			// also gets a wheel handler, so turning the wheel over it scrolls sideways.
			_vsc = new VScrollBar() { Name = "vsc", Dock = DockStyle.Right, Visible = true, };
			_vsc.Scroll += new ScrollEventHandler(vsc_Scroll);
			Controls.Add(_vsc);

			_hsc = new HScrollBar() { Name = "hsc", Dock = DockStyle.Bottom, Visible = true, };
			_hsc.Scroll += new ScrollEventHandler(hsc_Scroll);
			_hsc.MouseWheel += new MouseEventHandler(hsc_MouseWheel);
			Controls.Add(_hsc);

			SelectedRows = new SelectedListRowCollection(this);
			CheckedRows = new CheckedListRowCollection(this);

			InitializeValues();

			PerformLayout();

			_vsc.Visible = false;
			_hsc.Visible = false;

			// ThemeChanged is a static event, so the handler is detached in Dispose; otherwise the
			// static event would keep the control reachable.
			DGControlErrors.ThemeChanged += new EventHandler(DGControlErrors_ThemeChanged);
			// Runs the configuration step once. With no Configuring handler attached, the styles
			// come from the user's registry values.
			Configure();
		}

		/// <summary>
		/// Stores the new currency that the binder reports.
		/// </summary>
		public virtual void CurrencyChangedEventHandler(object sender, CurrencyEventArgs e)
		{
			ActiveCurrency = e.NewCurrency;
		}

		/// <summary>
		/// Never returns null: both the getter and the setter fall back to
		/// Currency.OperatingCurrency.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Currency ActiveCurrency
		{
			get
			{
				return _ActiveCurrency ?? Currency.OperatingCurrency;
			}
			set
			{
				_ActiveCurrency = value ?? Currency.OperatingCurrency;
			}
		}

		private Currency _ActiveCurrency = Currency.OperatingCurrency;

		/// <summary>
		/// Layout is redone before the base raises VisibleChanged, so handlers see up-to-date
		/// scrollbars.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible) { PerformLayout(); }
			base.OnVisibleChanged(e);

			if (RightToView == -1 || FindForm() == null || DesignMode)
				return;

			// Hiding the control here raises VisibleChanged again with Visible false, and that
			// second call skips the check.
			if (Visible == true && FieldLevelSecurity.IsUserAuthorized(RightToView, FindForm()) == false)
			{
				Visible = false;
				Invalidate();
			}
		}

		public SelectedListRowCollection SelectedRows { get; set; }
		public CheckedListRowCollection CheckedRows { get; set; }

		/// <summary>
		/// Header strip: one line tall at the top of DisplayRectangle. For example, Left 2 and
		/// Width 300 give a strip 299 wide.
		/// </summary>
		private Rectangle ColumnsBounds
		{
			get
			{
				return new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width - (DisplayRectangle.Left - 1), _iLineHeight);
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string EmptyMessage
		{
			get => this._sEmptyMessage;
			set => this._sEmptyMessage = value;
		}

		/// <summary>
		/// Forces a synchronous paint with _bRefreshingNow set, so an empty list shows
		/// RefreshMessage. The flag is false again by the time the method returns.
		/// </summary>
		protected void BeginRefresh()
		{
			_bRefreshingNow = true;
			Invalidate();
			Update();
			_bRefreshingNow = false;
		}

		/// <summary>
		/// Only clears the flag; BeginRefresh has already cleared it after its paint.
		/// </summary>
		protected void EndRefresh()
		{
			_bRefreshingNow = false;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RefreshMessage
		{
			get => this._sRefreshMessage;
			set => this._sRefreshMessage = value;
		}

		protected bool ColSizing
		{
			get { return _bColSizing; }
		}

		protected bool ColMouseDown
		{
			get { return _bColMouseDown; }
		}

		/// <summary>
		/// Each -= builds a new delegate, which matches the attached one by target and method, so
		/// the handlers are removed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_CurrencyChangedEventBinder != null)
				{
					_CurrencyChangedEventBinder.Unbind();
				}
				_vsc.Scroll -= new ScrollEventHandler(vsc_Scroll);
				_hsc.Scroll -= new ScrollEventHandler(hsc_Scroll);
				_hsc.MouseWheel -= new MouseEventHandler(hsc_MouseWheel);
				DGControlErrors.ThemeChanged -= new EventHandler(DGControlErrors_ThemeChanged);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Selects the top cached row, that is, the first visible row, not row 0 of the list. The
		/// row's Selected setter adds it to SelectedRows and, outside protected blocks, repaints it
		/// and raises SelectedIndexChanged.
		/// </summary>
		public virtual void SelectFirstVisibleListRow()
		{
			if (CachedRows != null && CachedRows.Count > 0)
			{
				SelectedRows.Clear();
				CachedRows[0].Selected = true;
			}
		}

		/// <summary>
		/// Counts the rows that are both selected and checked; returns 0 when nothing is selected.
		/// </summary>
		public int SelectedAndCheckedRowCount()
		{
			int iCount = 0;

			if (SelectedRows.Count > 0)
			{
				foreach (ListRow it in SelectedRows)
				{
					if (it.Checked)
					{
						iCount++;
					}
				}
			}

			return iCount;
		}

		/// <summary>
		/// Read-only blocks check toggling by the mouse and makes OnPaint lay a grey overlay over
		/// the list.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return _bReadOnly;
			}
			set
			{
				if (_bReadOnly != value)
				{
					Invalidate();
					_bReadOnly = value;
				}
			}
		}

		public bool HideColumnHeaders { get; set; } = false;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ColumnDrawingStyles ColumnDrawingStyle { get; set; }

		[DefaultValue(false)]
		public bool CheckRowOnDoubleClick { get; set; }
		/// <summary>
		/// With ProtectedStateChange set, the per-row repaints are skipped and no
		/// SelectedIndexChanged, RowCheck or RowChecked event fires; the caller chooses whether one
		/// repaint follows.
		/// </summary>
		protected void ClearSelectedAndChecked(bool bInvalidate)
		{
			try
			{
				ProtectedStateChange = true;
				SelectedRows.Clear();
				CheckedRows.Clear();
			}
			finally
			{
				ProtectedStateChange = false;
				if (bInvalidate)
				{
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Converts a client y into a virtual row index and the pixel offset within that row. With
		/// line height 16, headers shown, vertical scroll 32 and y 40: (40+32)/16 = 4, the offset
		/// is (72 % 16) - 1 = 7, and removing the header line gives row 3. Results outside
		/// 0..VirtualListSize-1 become RowIndex_Error. When the vertical bar is hidden, iOffset
		/// keeps the caller's value.
		/// </summary>
		private void GetRowIndexAndOffsetAt(int y, ref int iIndex, ref int iOffset)
		{
			iIndex = y / _iLineHeight;
			// The first line is treated as the header whatever the scroll position, because the
			// header is drawn fixed over the rows.
			if (!this.HideColumnHeaders && iIndex == 0)
			{
				iIndex = RowIndex_Columns;
				iOffset = 0;
				return;
			}

			if (Utils.ControlStateVisible(_vsc))
			{
				int iYOffset = -_vsc.Value;
				iIndex = (y - iYOffset) / _iLineHeight;
				iOffset = ((y - iYOffset) % _iLineHeight) - 1;
			}
			if (!this.HideColumnHeaders)
			{
				iIndex -= 1;
			}
			if (iIndex < 0 || iIndex > this.VirtualListSize - 1) { iIndex = RowIndex_Error; iOffset = 0; }
		}

		/// <summary>
		/// Computes the scroll value that puts the row's bottom at the bottom of the view. With
		/// line height 16, drawable height 200 and row 20: 21*16 - 200 + 16 = 152, which puts row
		/// 20 at y 184 to 200.
		/// </summary>
		public void VScrollTo(int iIndex)
		{
			int iNewVScrollValue = (iIndex + 1) * _iLineHeight - _iDrawableHeight + _iLineHeight;
			bool bInvalidate = false;

			// The value is clamped into Minimum..Maximum. Nothing scrolls while the vertical bar
			// is hidden, but the cache is still synced.
			if (Utils.ControlStateVisible(_vsc))
				if (iNewVScrollValue >= _vsc.Minimum && iNewVScrollValue <= _vsc.Maximum)
				{
					bInvalidate = _vsc.Value != iNewVScrollValue;
					_vsc.Value = iNewVScrollValue;
				}
				else if (iNewVScrollValue > _vsc.Maximum)
				{
					bInvalidate = _vsc.Value != _vsc.Maximum;
					_vsc.Value = _vsc.Maximum;
				}
				else
				{
					bInvalidate = _vsc.Value != _vsc.Minimum;
					_vsc.Value = _vsc.Minimum;
				}

			// Syncs the cache at once, so GetRowForIndex can find the row as soon as this returns;
			// the repaint happens only if the scroll value actually changed.
			int iOffsetDummy = 0;
			SyncCacheToView(ref iOffsetDummy);

			if (bInvalidate)
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Passing true also nulls the list, which forces the next UpdateCache to fetch even when
		/// the visible range has not changed.
		/// </summary>
		private protected void ClearCachedRows(bool bSetToNull)
		{
			if (CachedRows != null && CachedRows.Count > 0)
			{
				CachedRows.Clear();
			}

			if (bSetToNull) { CachedRows = null; }
		}

		/// <summary>
		/// Raises CacheVirtualRows, then passes the result through each active extension's
		/// FilterListRows in order, each one receiving the previous output. Returns null when no
		/// handler supplies rows.
		/// </summary>
		private List<ListRow> GetRowsFromCache(DGCacheVirtualRowsEventArgs args)
		{
			var oQueryResult = OnCacheVirtualRows(args);
			foreach (var extension in Extensions.Where(x => x.Active))
			{
				if (extension is ListDialogExtensions.IListExtension listExtension)
				{
					oQueryResult = listExtension.FilterListRows(this, oQueryResult);
				}
				else if (extension is IListExtension customListExtension)
				{
					oQueryResult = customListExtension.FilterListRows(this, oQueryResult);
				}
			}
			return oQueryResult;
		}

		/// <summary>
		/// Returns null when nothing is subscribed; UpdateCache then leaves CachedRows null.
		/// </summary>
		protected virtual List<ListRow> OnCacheVirtualRows(DGCacheVirtualRowsEventArgs args)
		{
			if (CacheVirtualRows != null)
			{
				return CacheVirtualRows(this, args);
			}
			return null;
		}

		/// <summary>
		/// Resolves the row through GetRowForIndex with scrolling allowed; OnPaint calls it only
		/// for indexes inside the cache.
		/// </summary>
		protected virtual ListRow OnRetrieveVirtualRow(DGRetrieveVirtualRowEventArgs args)
		{
			return GetRowForIndex(args.RowIndex);
		}

		/// <summary>
		/// A handler that triggers the same event again is ignored, because this event's tag sits
		/// on top of the stack; other events may still nest. The finally pops the tag even if a
		/// handler throws. The other raisers below follow the same pattern.
		/// </summary>
		protected virtual void OnColumnClick(ColumnClickEventArgs args)
		{
			if (ColumnClick != null && _stkEventFiring.Peek() != enmEvents.ColumnClick)
			{
				try
				{
					_stkEventFiring.Push(enmEvents.ColumnClick);
					ColumnClick(this, args);
				}
				finally
				{
					_stkEventFiring.Pop();
				}
			}
		}

		protected virtual void OnRowDrag(ItemDragEventArgs args)
		{
			if (RowDrag != null && _stkEventFiring.Peek() != enmEvents.RowDrag)
			{
				try
				{
					_stkEventFiring.Push(enmEvents.RowDrag);
					RowDrag(this, args);
				}
				finally
				{
					_stkEventFiring.Pop();
				}
			}
		}

		protected virtual void OnRowCheck(RowCheckEventArgs args)
		{
			if (RowCheck != null && _stkEventFiring.Peek() != enmEvents.RowCheck)
			{
				try
				{
					_stkEventFiring.Push(enmEvents.RowCheck);
					RowCheck(this, args);
				}
				finally
				{
					_stkEventFiring.Pop();
				}
			}
		}

		protected virtual void OnRowChecked(RowCheckedEventArgs args)
		{
			if (RowChecked != null && _stkEventFiring.Peek() != enmEvents.RowChecked)
			{
				try
				{
					_stkEventFiring.Push(enmEvents.RowChecked);
					RowChecked(this, args);
				}
				finally
				{
					_stkEventFiring.Pop();
				}
			}
		}

		protected virtual void OnSelectedIndexChanged()
		{
			if (SelectedIndexChanged != null && _stkEventFiring.Peek() != enmEvents.SelectedIndexChanged)
			{
				try
				{
					_stkEventFiring.Push(enmEvents.SelectedIndexChanged);
					SelectedIndexChanged(this, new EventArgs());
				}
				finally
				{
					_stkEventFiring.Pop();
				}
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams oParams = base.CreateParams;
				oParams.ExStyle &= ~0x08000000; // Turn off WS_EX_NOACTIVATE
				return oParams;
			}
		}

		#region Configure Events

		/// <summary>
		/// This function forces a call to the ConfiguringEventHandler of the host class
		/// </summary>
		public void Configure()
		{
			OnConfiguring(new ConfigurationEventArgs());
		}

		public event ConfigurationEventHandler Configuring;

		/// <summary>
		/// When handlers are attached, only the settings they put in args are applied and the
		/// registry is not read; with none attached, the registry supplies the settings.
		/// </summary>
		protected virtual void OnConfiguring(ConfigurationEventArgs args)
		{
			if (Configuring != null)
			{
				Configuring(this, args);
				LoadEAListViewStyleSetting(args);
			}
			else
			{
				LoadEAListViewStyleSetting(null);
			}
		}

		/// <summary>
		/// The registry key under the current user that holds the ListView style setting
		/// </summary>
		internal const string ListDialogsRegKey = @"SOFTWARE\Digital Gateway Inc\NET\e-automate\ListDialogs";

		/// <summary>
		/// This function loads the EA ListView style setting
		/// </summary>
		private void LoadEAListViewStyleSetting(ConfigurationEventArgs args)
		{
			// Runs only when no handler provided settings. If the key is missing, args stays empty
			// and the current styles are kept.
			if (args == null)
			{
				args = new ConfigurationEventArgs();
				try
				{
					Microsoft.Win32.RegistryKey oRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ListDialogsRegKey);
					if (oRegKey != null)
					{
						object oListViewStyleValue = oRegKey.GetValue("ListViewStyle");
						object oUseColGridLinesValue = oRegKey.GetValue("UseColGridlines");
						object oUseHotTrackingValue = oRegKey.GetValue("UseHotTracking");
						oRegKey.Close();
						// An absent ListViewStyle value counts as GridLines, that is, LINE. Text
						// that does not parse leaves iConv at 0, and a number matching no case
						// adds no setting.
						int iConv = (int)GridViewSetting.GridLines;
						if (oListViewStyleValue != null)
						{
							int.TryParse(oListViewStyleValue.ToString(), out iConv);
						}
						switch (iConv)
						{
							case (int)GridViewSetting.None:
								args.Settings.Add("RowDrawingStyle", RowDrawingStyles.NONE);
								break;
							case (int)GridViewSetting.Bar:
								args.Settings.Add("RowDrawingStyle", RowDrawingStyles.BAR);
								break;
							case (int)GridViewSetting.GridLines:
								args.Settings.Add("RowDrawingStyle", RowDrawingStyles.LINE);
								break;
						}
						// A stored 1 selects column lines; any other value, including unparsable
						// text, selects NONE.
						if (oUseColGridLinesValue != null)
						{
							iConv = (int)GridViewSetting.None;
							int.TryParse(oUseColGridLinesValue.ToString(), out iConv);
							if (iConv == (int)ColumnDrawingStyles.LINE)
							{
								args.Settings.Add("ColumnDrawingStyle", ColumnDrawingStyles.LINE);
							}
							else
							{
								args.Settings.Add("ColumnDrawingStyle", ColumnDrawingStyles.NONE);
							}
						}
						if (oUseHotTrackingValue != null)
						{
							int iUse = 0;
							int.TryParse(oUseHotTrackingValue.ToString(), out iUse);
							// Only the value 1 adds a setting, so hot tracking can be switched on
							// here but never off.
							if (iUse == 1)
							{
								args.Settings.Add("EnableHotRowTracking", true);
							}
						}
					}
				}
				catch
				{
					// Dont' fail if we can't laod
				}
			}
			// Both keys are accepted. RowDrawingStyle is applied second, so it wins when both are
			// present.
			if (args.Settings.ContainsKey("ListDrawingStyle"))
			{
				RowDrawingStyle = (RowDrawingStyles)args.Settings["ListDrawingStyle"];
			}
			if (args.Settings.ContainsKey("RowDrawingStyle"))
			{
				RowDrawingStyle = (RowDrawingStyles)args.Settings["RowDrawingStyle"];
			}
			if (args.Settings.ContainsKey("ColumnDrawingStyle"))
			{
				ColumnDrawingStyle = (ColumnDrawingStyles)args.Settings["ColumnDrawingStyle"];
			}
			if (args.Settings.ContainsKey("EnableHotRowTracking"))
			{
				EnableHotRowTracking = (bool)args.Settings["EnableHotRowTracking"];
			}
		}
		#endregion Configure Events

		public event SortColumnChangingEventHandler SortColumnChanging;

		/// <summary>
		/// Handlers may rewrite iSortColumnNew and SortDirectionNew; Sort applies whatever they
		/// leave.
		/// </summary>
		protected virtual void OnSortColumnChanging(SortColumnChangingEventArgs args)
		{
			if (SortColumnChanging != null)
			{
				SortColumnChanging(this, args);
			}
		}

		public class SortColumnChangingEventArgs : EventArgs
		{
			public int iSortColumnNew { get; set; }

			public enmSortDirection SortDirectionNew { get; set; }

			public SortColumnChangingEventArgs(int sortColumnNew, enmSortDirection sortDirectionNew)
			{
				this.iSortColumnNew = sortColumnNew;
				this.SortDirectionNew = sortDirectionNew;
			}
		}

		public delegate void ConfigurationEventHandler(object Sender, ConfigurationEventArgs args);

		public delegate void SortColumnChangingEventHandler(object Sender, SortColumnChangingEventArgs args);

		/// <summary>
		/// Settings and ConfigArgs expose the same dictionary.
		/// </summary>
		public class ConfigurationEventArgs : EventArgs
		{
			[Obsolete("Use Settings instead")] public Dictionary<string, object> ConfigArgs = new Dictionary<string, object>();
			public Dictionary<string, object> Settings { get => ConfigArgs; set => ConfigArgs = value; }
		}

		/// <summary>
		/// Re-reads the registry directly, without raising Configuring, so styles supplied by
		/// handlers are replaced by the registry values.
		/// </summary>
		private void DGControlErrors_ThemeChanged(object sender, EventArgs e)
		{
			LoadEAListViewStyleSetting(null);
			Invalidate();
		}

		/// <summary>
		/// Resets geometry and interaction state and clears _bPrepared so the next preparation
		/// recomputes everything. CachedRows, selection, columns and scroll values are left
		/// untouched.
		/// </summary>
		private void InitializeValues()
		{
			_iVirtualListSize = 0;
			_iLineWidth = 0;
			_iDrawableWidth = 0;
			_iDrawableHeight = 0;
			_iVisibleStartIndex = -1;
			_iVisibleEndIndex = -1;
			_bColSizing = false;
			_bColMouseDown = false;
			_iHotColumnIndex = -1;
			_iHotRowIndex = -1;
			_iDragColumnMouseOffset = 0;
			_bPrepared = false;
		}

		/// <summary>
		/// Passes false so that PrepareScrollbars does not call PerformLayout again from inside
		/// layout.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			PrepareScrollbars(true, false);
			base.OnLayout(levent);
		}

		/// <summary>
		/// Stores the current view's scroll location.
		/// </summary>
		public void PushScrollLocation()
		{
			// Pairs are popped in reverse order by PopScrollLocation.
			_stScrollValues.Push(new KeyValuePair<int, int>(_hsc.Value, _vsc.Value));
		}

		/// <summary>
		/// Restores the stored scroll location.
		/// </summary>
		public void PopScrollLocation()
		{
			// Throws if nothing was pushed. Restored values must still lie within each bar's
			// Minimum..Maximum, or the ScrollBar setter throws.
			KeyValuePair<int, int> currentKpair = _stScrollValues.Pop();

			_hsc.Value = currentKpair.Key;
			_vsc.Value = currentKpair.Value;

			//Sync the cache and view.
			this.SyncCacheToView();

			// The values are assigned again after the cache sync.
			_hsc.Value = currentKpair.Key;
			_vsc.Value = currentKpair.Value;
		}

		/// <summary>
		/// Overload that also performs layout when the geometry is recomputed.
		/// </summary>
		private void PrepareScrollbars(bool bForce)
		{
			PrepareScrollbars(bForce, true);
		}

		/// <summary>
		/// Recomputes the geometry when not yet prepared or when forced. Showing one bar takes
		/// space from the other axis, so each need is checked twice. For example, width 300 with
		/// line width 290 and data taller than the view: the vertical bar appears first, narrows
		/// the width to 283, and the second pass then adds the horizontal bar.
		/// </summary>
		private void PrepareScrollbars(bool bForce, bool bPerformLayout)
		{
			if (!_bPrepared || bForce)
			{
				_iDrawableHeight = DisplayRectangle.Height;
				_iDrawableWidth = DisplayRectangle.Width;

				// An empty area returns before _bPrepared is set, so the next call tries again.
				if (_iDrawableHeight < 1 || _iDrawableWidth < 1) { return; }

				_iLineHeight = this.Font.Height + this.LinePad;

				_iLineWidth = _iCheckBoxWidth;

				for (int i = 0; i < this.Columns.Count; i++)
				{
					_iLineWidth += this.Columns[i].Width;
				}

				// The +1 leaves room for the header line.
				_iDataHeight = _iLineHeight * (this.VirtualListSize + 1);

				bool bHScrollBarVisible = false;
				bool bVScrollBarVisible = false;

				if (_iLineWidth > _iDrawableWidth)
				{
					bHScrollBarVisible = true;
					_iDrawableHeight -= _hsc.Height;
				}

				if (_iDataHeight > _iDrawableHeight)
				{
					bVScrollBarVisible = true;
					_iDrawableWidth -= _vsc.Width;
				}

				// Second pass, for bars that became necessary only after the other bar took space.
				if (!bHScrollBarVisible && _iLineWidth > _iDrawableWidth)
				{
					bHScrollBarVisible = true;
					_iDrawableHeight -= _hsc.Height;
				}
				if (!bVScrollBarVisible && _iDataHeight > _iDrawableHeight)
				{
					bVScrollBarVisible = true;
					_iDrawableWidth -= _vsc.Width;
				}

				// Maximum is always _iLineWidth, since iVWOld equals the drawable width, and
				// LargeChange is the visible width. The furthest reachable value is therefore
				// _iLineWidth - _iDrawableWidth + 1.
				if (bHScrollBarVisible && _iDrawableWidth > 0)
				{
					if (!Utils.ControlStateVisible(_hsc))
					{
						// A bar that has just been shown starts at its minimum.
						_hsc.Value = _hsc.Minimum;
						_hsc.Visible = true;
						this.Invalidate(_hsc.Bounds);
					}
					int iVWOld = _iDrawableWidth;
					_hsc.Minimum = 0;
					_hsc.Maximum = _iLineWidth - _iDrawableWidth + iVWOld;
					_hsc.SmallChange = _iLineHeight;
					_hsc.LargeChange = iVWOld;
				}
				else if (Utils.ControlStateVisible(_hsc))
				{
					// The hidden bar's area, plus 2 pixels on each side, is repainted so that the
					// border is redrawn.
					Rectangle _rc = _hsc.Bounds;
					_hsc.Visible = false;
					_rc.Inflate(2, 2);
					this.Invalidate(_rc);
				}

				if (bVScrollBarVisible && _iDrawableHeight > 0)
				{
					if (!Utils.ControlStateVisible(_vsc))
					{
						_vsc.Value = _vsc.Minimum;
						_vsc.Visible = true;
						this.Invalidate(_vsc.Bounds);
					}
					// A page is the visible height minus the header line, at least two lines. With
					// data height 800, drawable height 200 and line height 16: LargeChange 184,
					// Maximum 784, and the highest reachable value is 601.
					var iVHOld = Math.Max(_iDrawableHeight - _iLineHeight, 2 * _iLineHeight);
					_vsc.Minimum = 0;
					_vsc.Maximum = _iDataHeight - _iDrawableHeight + iVHOld;
					_vsc.SmallChange = _iLineHeight;
					_vsc.LargeChange = iVHOld;
				}
				else if (Utils.ControlStateVisible(_vsc))
				{
					Rectangle _rc = _vsc.Bounds;
					_vsc.Visible = false;
					_rc.Inflate(2, 2);
					this.Invalidate(_rc);
				}

				// False when called from OnLayout, which avoids recursive layout.
				if (bPerformLayout)
				{
					this.PerformLayout();
				}
			}

			// Also set when nothing was recomputed.
			_bPrepared = true;
		}

		/// <summary>
		/// Errors go to DGControlErrors.OnError instead of propagating; most input and paint
		/// handlers here follow the same pattern.
		/// </summary>
		protected override void OnResize(EventArgs eventargs)
		{
			try
			{
				PrepareScrollbars(true);
				Invalidate();
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
			base.OnResize(eventargs);
		}

		/// <summary>
		/// Marking these keys as input keys makes them reach OnKeyDown instead of being used for
		/// focus navigation.
		/// </summary>
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			try
			{
				// Shuts off .Net Framework from trying to use Keyboard events to control HScrollbar
				switch (e.KeyCode)
				{
					case Keys.PageUp:
					case Keys.PageDown:
					case Keys.Up:
					case Keys.Down:
						e.IsInputKey = true;
						break;
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Moves the focus row for arrow, paging, Home and End keys and updates the selection;
		/// other keys change nothing. _iCurrentIndex is the focus row and _iStartIndex the anchor
		/// for Shift ranges.
		/// </summary>
		private void KeySelection(Keys KeyCode, Keys Modifiers)
		{
			try
			{
				int iMoveX = 0;
				ListRow it = null;
				int iOldIndex = 0;
				int iNewIndex = 0;
				int iRawStepValue = 0;

				// Up and PageUp set the direction to -1, Down and PageDown to +1; only the paging
				// keys later turn the direction into a full page.
				switch (KeyCode)
				{
					case Keys.PageUp:
					case Keys.Up:
						iRawStepValue = -1;
						break;
					case Keys.PageDown:
					case Keys.Down:
						iRawStepValue = +1;
						break;
					// Home and End jump to the first or last row. With MultiSelect and Shift,
					// everything from the anchor to that end is selected; otherwise the target row
					// becomes the only selection and the new anchor.
					case Keys.End:
					case Keys.Home:
						try
						{
							ProtectedStateChange = true;
							iOldIndex = _iCurrentIndex;

							if (KeyCode == Keys.Home)
							{
								_iCurrentIndex = 0;
							}
							else
							{
								_iCurrentIndex = _iVirtualListSize - 1;
							}

							ListRow oNewRow = GetRowForIndex(_iCurrentIndex);

							if (oNewRow != null)
							{
								if (_bMultiSelect && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
								{
									SelectedRows.Clear();

									if (KeyCode == Keys.Home)
									{
										// Each GetRowForIndex call may scroll and fetch a new page
										// when idx lies outside the cache.
										for (int idx = _iStartIndex; idx >= 0; idx--)
										{
											GetRowForIndex(idx).Selected = true;
										}
									}
									else if (KeyCode == Keys.End)
									{
										for (int idx = _iStartIndex; idx < _iVirtualListSize; idx++)
										{
											GetRowForIndex(idx).Selected = true;
										}
									}

									Invalidate();
								}
								else
								{
									_iStartIndex = oNewRow.Index;
									Rectangle rcInvalidate = Rectangle.Empty;
									// Only when exactly one row was selected is the repaint
									// limited to the old and new rows.
									if (SelectedRows.Count == 1)
									{
										rcInvalidate = SelectedRows[0].RowBounds;
									}
									SelectedRows.Clear();
									if (rcInvalidate != Rectangle.Empty)
									{
										rcInvalidate = Rectangle.Union(rcInvalidate, oNewRow.RowBounds);
										rcInvalidate.Inflate(0, 2);
									}
									oNewRow.Selected = true;
									Invalidate(rcInvalidate);
								}

								OnSelectedIndexChanged();
							}
						}
						finally
						{
							ProtectedStateChange = false;
						}

						// NOTE: Return is so big arrow jump doesn't fall through to bottom of this function 
						//		 and eliminate all the selections we just made in the uncommon case of a multi-selected list.
						return;
					default:
						break;
				}
				// The focus row moves by one row or one page. With nothing selected, any of these
				// keys selects row 0.
				if (iRawStepValue != 0)
				{
					if (SelectedRows.Count >= 1)
					{
						if (KeyCode == Keys.PageUp || KeyCode == Keys.PageDown)
						{
							// If the focus row is inside the cache but not on its first or last
							// row, PageUp or PageDown first moves to that edge row.
							if (CachedRows != null && CachedRows.Count > 0 && CachedRows[0].Index != _iCurrentIndex && CachedRows[CachedRows.Count - 1].Index != _iCurrentIndex)
							{
								if (KeyCode == Keys.PageUp)
								{
									iMoveX = CachedRows[0].Index - _iCurrentIndex;
								}
								else if (KeyCode == Keys.PageDown)
								{
									iMoveX = CachedRows[CachedRows.Count - 1].Index - _iCurrentIndex;
								}
							}
							else
							{
								// Otherwise it moves one page: with drawable height 200 and line
								// height 16, that is (12 - 1) = 11 rows.
								iMoveX = (_iDrawableHeight / _iLineHeight - 1) * iRawStepValue;
							}
						}
						else
						{
							iMoveX = iRawStepValue;
						}
						iOldIndex = _iCurrentIndex;
						iNewIndex = iOldIndex + iMoveX;
					}
					else
					{
						iNewIndex = 0;
					}
					// The target is clamped to 0..size-1. With an empty list this gives -1, for
					// which GetRowForIndex returns null, so nothing happens.
					if (iNewIndex < 0)
					{
						iNewIndex = 0;
					}
					else if (iNewIndex >= _iVirtualListSize)
					{
						iNewIndex = _iVirtualListSize - 1;
					}

					// Scrolls the target into view and fetches it.
					it = GetRowForIndex(iNewIndex, true);
					if (it != null)
					{
						try
						{
							ProtectedStateChange = true;
							// The old selection area is captured before the change, so that both
							// old and new rows are repainted.
							Region old = SelectedRegion();
							_iCurrentIndex = iNewIndex;
							// Any modifier state other than Shift alone clears the selection and
							// moves the anchor to the new row.
							if (Modifiers != Keys.Shift)
							{
								SelectedRows.Clear();
								_iStartIndex = iNewIndex;
							}
							// The Shift range is kept between the anchor and the focus row by
							// adding or removing only the rows crossed by this step.
							if (_bMultiSelect && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
							{
								// Back on the anchor: rows between the old focus row and the
								// anchor are deselected. For example, anchor 5, old 6, Up: row 6
								// is deselected.
								if (_iStartIndex == _iCurrentIndex)
								{
									if (iRawStepValue < 0)
									{
										for (int idx = iOldIndex; idx > _iStartIndex; idx--)
										{
											GetRowForIndex(idx).Selected = false;
										}
									}
									else
									{
										for (int idx = iOldIndex; idx < _iStartIndex; idx++)
										{
											GetRowForIndex(idx).Selected = false;
										}
									}
								}
								else if (_iStartIndex < _iCurrentIndex)
								{
									// The focus row is now below the anchor. If the old focus row
									// was above it, the range crossed over, so the rows above the
									// anchor are deselected and counting restarts at the anchor.
									// For example, anchor 3 and old focus 4: Down to 5 selects 5,
									// and Up from 6 to 5 deselects 6.
									if (iOldIndex < _iStartIndex)
									{
										for (int idx = iOldIndex; idx < _iStartIndex; idx++)
										{
											GetRowForIndex(idx).Selected = false;
										}
										iOldIndex = _iStartIndex;
									}
									if (iRawStepValue < 0)
									{
										for (int idx = iOldIndex; idx > iNewIndex; idx--)
										{
											GetRowForIndex(idx).Selected = false;
										}
									}
									else
									{
										for (int idx = iOldIndex + 1; idx <= iNewIndex; idx++)
										{
											GetRowForIndex(idx).Selected = true;
										}
									}
								}
								else
								{
									// Mirror case for a focus row above the anchor. For example,
									// anchor 8 and old focus 7: Up to 6 selects 6, and Down from 6
									// back to 7 deselects 6.
									if (iOldIndex > _iStartIndex)
									{
										for (int idx = iOldIndex; idx > _iStartIndex; idx--)
										{
											GetRowForIndex(idx).Selected = false;
										}
										iOldIndex = _iStartIndex;
									}
									if (iRawStepValue > 0)
									{
										for (int idx = iOldIndex; idx < iNewIndex; idx++)
										{
											GetRowForIndex(idx).Selected = false;
										}
									}
									else
									{
										for (int idx = iOldIndex - 1; idx >= iNewIndex; idx--)
										{
											GetRowForIndex(idx).Selected = true;
										}
									}
								}
							}
							else
							{
								// After the Clear above this selects the row. When Shift is held
								// without MultiSelect no Clear ran, so an already selected row is
								// deselected.
								it.Selected = !it.Selected;
							}
							// SelectedIndexChanged is raised here even when the step changed
							// nothing.
							old.Union(SelectedRegion());
							Invalidate(old);
							OnSelectedIndexChanged();
						}
						finally
						{
							ProtectedStateChange = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
		}

		/// <summary>
		/// Up to 19 rows are unioned one by one; 20 or more fall back to the whole display area,
		/// which keeps the region simple.
		/// </summary>
		private Region SelectedRegion()
		{
			Region r = new Region(Rectangle.Empty);

			if (SelectedRows.Count < 20)
			{
				foreach (ListRowInternal it in SelectedRows)
				{
					r.Union(it.InvalidationBounds);
				}
			}
			else
			{
				r.Union(DisplayRectangle);
			}

			return r;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Apps && SelectedRows.Count == 1)
			{
				// The Apps key with one selected row simulates a right mouse-up just below the
				// row's first field. This needs that row to have at least one field.
				OnMouseUp(new MouseEventArgs(MouseButtons.Right, 1, SelectedRows[0].Fields[0].Bounds.Location.X, SelectedRows[0].Fields[0].Bounds.Location.Y + _iLineHeight, 0));
			}
			base.OnKeyUp(e);
		}

		[Obsolete("We may get rid of this function.", false)]
		public void DoKeyDown(KeyEventArgs e)
		{
			this.OnKeyDown(e);
		}

		/// <summary>
		/// Type-ahead runs first, then navigation, then Space with no modifiers toggles the check
		/// of every selected row. The base handler runs in finally, so KeyDown subscribers always
		/// get the key.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			try
			{
				HandleKeyPress(GetKeyPress(e));

				KeySelection(e.KeyCode, e.Modifiers);

				if (CheckBoxes && e.KeyCode == Keys.Space && e.Modifiers == Keys.None && SelectedRows.Count > 0)
				{
					for (int i = 0; i < SelectedRows.Count; i++)
					{
						ListRowInternal lrSelected = (ListRowInternal)SelectedRows[i];
						// Each toggle goes through the Checked setter, so RowCheck and RowChecked
						// fire once per row.
						lrSelected.Checked = !lrSelected.Checked;
					}
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
			finally
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Maps a key to a type-ahead character, or returns null. Letter key codes equal the
		/// capital letters, and +32 gives lower case; letters with Ctrl or Alt are ignored. D0..D9
		/// equal '0'..'9', and NumPad0..NumPad9 (96..105) minus 48 give the same digits, for
		/// example NumPad5: 101 - 48 = '5'.
		/// </summary>
		private KeyPressEventArgs GetKeyPress(KeyEventArgs e)
		{
			char c = (char)0;

			if (e.KeyValue >= (int)Keys.A && e.KeyValue <= (int)Keys.Z)
			{
				if (!e.Control && !e.Alt)
				{
					if (e.Shift)
					{
						c = (char)e.KeyValue;
					}
					else
					{
						c = (char)(e.KeyValue + 32);
					}
				}
			}
			else if (e.KeyValue >= (int)Keys.D0 && e.KeyValue <= (int)Keys.D9)
			{
				c = (char)e.KeyValue;
			}
			else if (e.KeyValue >= (int)Keys.NumPad0 && e.KeyValue <= (int)Keys.NumPad9)
			{
				c = (char)(e.KeyValue - 48);
			}

			if (c != 0)
			{
				// Suppresses the KeyPress that would otherwise follow, so the character is handled
				// only once.
				e.SuppressKeyPress = true;
				return new KeyPressEventArgs(c);
			}

			return null;
		}

		protected void HandleKeyPress(KeyPressEventArgs e)
		{
			if (e == null) { return; }
			DateTime dt = DateTime.Now;

			// Only printable ASCII (32..126) takes part. A key within 800 ms of the previous one
			// extends the search, otherwise it starts a new one: "a" then "b" after 300 ms
			// searches "ab"; a pause of 1 s and then "c" searches "c".
			if ((e.KeyChar >= (char)32) && (e.KeyChar <= (char)126))
			{
				if (dt.Subtract(dtLastKey).TotalMilliseconds < 800)
				{
					_lstSearchKeys.Add(e);
					SendSearchString();
				}
				else
				{
					_lstSearchKeys.Clear();
					_lstSearchKeys.Add(e);
					SendSearchString();
				}

				dtLastKey = dt;
			}
		}

		private void SendSearchString()
		{
			StringBuilder sbSearch = new StringBuilder();

			foreach (KeyPressEventArgs key in _lstSearchKeys)
			{
				sbSearch.Append(key.KeyChar);
			}

			OnSearchString(sbSearch.ToString());
		}

		private ListRow GetRowForIndex(int Index)
		{
			return GetRowForIndex(Index, true);
		}

		/// <summary>
		/// Maps a virtual index to a cached row. Outside the cached range it may scroll the row
		/// into view, which resyncs the cache, and then looks again. For example, cache start 40
		/// with 12 rows and Index 60 gives offset 20, so it scrolls. Returns null for negative
		/// indexes and for rows still not cached; while CachedRows is null it does not scroll at
		/// all.
		/// </summary>
		private ListRow GetRowForIndex(int Index, bool bScrollTo)
		{
			if (Index >= 0)
			{
				// Redudant check, but it's executed very often
				int iVisibleIndex = Index - _iVisibleStartIndex;

				// The bounds are checked again below, after a possible scroll.
				if (iVisibleIndex < 0 || (CachedRows != null && iVisibleIndex >= CachedRows.Count))
				{
					if (bScrollTo)
					{
						this.VScrollTo(Index);
						iVisibleIndex = Index - _iVisibleStartIndex;
					}
				}

				if (iVisibleIndex >= 0 && CachedRows != null && iVisibleIndex < CachedRows.Count)
				{
					return CachedRows[iVisibleIndex];
				}
			}
			return null;
		}

		/// <summary>
		/// Type-ahead works only on a sorted list. Both sides are lowercased and the closest-match
		/// ordered search returns the first row whose sort field is not before the text. For
		/// example, "ab" finds "abc", because "abc".CompareTo("ab") &gt; 0.
		/// </summary>
		protected virtual void OnSearchString(string sSearch)
		{
			if (_iSortColumn >= 0)
			{
				sSearch = sSearch.ToLower();

				ListRow it = FindRow(delegate (ListRow cmp)
				{
					return cmp.Fields[this.SortDataIndex].Text.ToLower().CompareTo(sSearch);
				}, true);

				if (it != null)
				{
					// The found row becomes the only selection and is scrolled to.
					SelectedRows.Clear();
					it.Selected = true;
					VScrollTo(it.Index);
				}
			}
		}

		/// <summary>
		/// The wheel scrolls horizontally when the horizontal bar is visible and either there is no
		/// vertical bar, the pointer is below the bar's top, or it is in the header line. Otherwise
		/// it scrolls vertically.
		/// </summary>
		protected void HandleMouseWheel(MouseEventArgs e)
		{
			try
			{
				int iMaxScrollingArea;
				int i;
				int iVScrollbarDelta;

				if (_hsc.Visible
					&& (!_vsc.Visible || e.Location.Y > _hsc.Top || e.Location.Y < _iLineHeight))
				{
					// Horizontal scrolling moves one SmallChange per event in the direction of the
					// wheel, whatever the size of the delta.
					i = _hsc.Value + (_hsc.SmallChange * -Math.Sign(e.Delta));
					iMaxScrollingArea = _hsc.Maximum - _hsc.LargeChange;

					if (i >= _hsc.Minimum && i <= iMaxScrollingArea)
					{
						_hsc.Value = i;
					}
					else if (i > iMaxScrollingArea)
					{
						// Clamps to Maximum - LargeChange + 1, the highest value reachable by user
						// scrolling.
						_hsc.Value = iMaxScrollingArea + 1;
					}
					else
					{
						_hsc.Value = _hsc.Minimum;
					}
					this.Invalidate();
				}
				else if (_vsc.Visible)
				{
					// Vertical movement waits until the built-up delta reaches one notch
					// (SystemInformation.MouseWheelScrollDelta).
					_iMouseWheelDelta += e.Delta;
					if (Math.Abs(_iMouseWheelDelta) >= SystemInformation.MouseWheelScrollDelta)
					{
						// Turning the wheel toward the user (negative delta) scrolls down. For
						// example, delta -240 with a 120 notch gives +2 notches, times SmallChange
						// 16 gives +32 pixels.
						iVScrollbarDelta = -(1 * (_iMouseWheelDelta / SystemInformation.MouseWheelScrollDelta));
						_iMouseWheelDelta = 0;
						iVScrollbarDelta *= _vsc.SmallChange;

						if (iVScrollbarDelta < 0)
						{
							if (_vsc.Value + iVScrollbarDelta > _vsc.Minimum)
							{
								_vsc.Value += iVScrollbarDelta;
							}
							else
							{
								_vsc.Value = _vsc.Minimum;
							}
						}
						else
						{
							iMaxScrollingArea = _vsc.Maximum - _vsc.LargeChange;
							if (_vsc.Value + iVScrollbarDelta < iMaxScrollingArea)
							{
								_vsc.Value += iVScrollbarDelta;
							}
							else
							{
								_vsc.Value = iMaxScrollingArea + 1;
							}
						}
						// Setting Value in code does not raise the Scroll event, so the repaint is
						// requested here.
						Invalidate();
					}
				}
				else
				{
					// With no visible bar, any partial delta is discarded.
					_iMouseWheelDelta = 0;
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			this.HandleMouseWheel(e);
			base.OnMouseWheel(e);
		}

		private void vsc_MouseWheel(object sender, MouseEventArgs e)
		{
			HandleMouseWheel(e);
		}

		/// <summary>
		/// Unhooking first prevents a double subscription when the same parent is set again.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			if (Parent != null)
			{
				UnhookFromParentEvents(Parent);

				Parent.Disposed += new EventHandler(Parent_Disposed);
			}
			base.OnParentChanged(e);
		}

		private void UnhookFromParentEvents(object oParent)
		{
			((Control)oParent).Disposed -= new EventHandler(Parent_Disposed);
		}

		/// <summary>
		/// Detaches from the parent being disposed.
		/// </summary>
		private void Parent_Disposed(object sender, EventArgs e)
		{
			UnhookFromParentEvents(sender);
		}

		private void hsc_MouseWheel(object sender, MouseEventArgs e)
		{
			HandleMouseWheel(e);
		}

		/// <summary>
		/// Only repaints; OnPaint resyncs the cache from the new scroll position, so rows are
		/// fetched at paint time.
		/// </summary>
		private void vsc_Scroll(object sender, ScrollEventArgs e)
		{
			try
			{
				int iDelta = e.NewValue - e.OldValue;
				if (iDelta != 0)
				{
					Invalidate();
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
		}

		protected override void OnInvalidated(InvalidateEventArgs e)
		{
			base.OnInvalidated(e);
		}
		private void hsc_Scroll(object sender, ScrollEventArgs e)
		{
			try
			{
				int iDelta = e.NewValue - e.OldValue;
				if (iDelta != 0)
				{
					Invalidate();
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
		}

		/// <summary>
		/// Uses the current mouse position. A double-click on the header or on empty space returns
		/// before base.OnDoubleClick, so DoubleClick is raised only over a row.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			Point ptHot = this.PointToClient(Control.MousePosition);
			int iIndex = GetRowIndexAt(ptHot.Y);
			if (iIndex >= 0)
			{
				// The one-argument GetColumnIndexAt tests against header bounds from the last
				// paint, so any x inside a column counts.
				int columnIndex = this.GetColumnIndexAt(ptHot.X);
				if (columnIndex > -1 && CheckBoxes && CheckRowOnDoubleClick)
				{
					var row = GetRowForIndex(iIndex);
					row.Checked = !row.Checked;
				}

				base.OnDoubleClick(e);
			}
		}

		/// <summary>
		/// The area of the floating header is always repainted, so a finished drag leaves no trace.
		/// A left release after a header press raises ColumnClick and then either moves the dragged
		/// column or, with no drop marker, sorts by the column when released over it.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				Region reg = new Region(Rectangle.Empty);

				reg.Union(GetDragColPreviousRegion);

				if (e.Button == MouseButtons.Left)
				{
					if (_bColMouseDown && _iHotColumnIndex > -1)
					{
						OnColumnClick(new ColumnClickEventArgs(_iHotColumnIndex));

						if (AllowColumnReorder && IndicatedColumns.Count > 0)
						{
							bool bUpdate = false;
							foreach (ListColumnInternal it in IndicatedColumns)
							{
								if (it.Indicator == ColumnIndicator.InsertLeft || it.Indicator == ColumnIndicator.InsertRight)
								{
									if (_iHotColumnIndex > -1)
									{
										// Get the ListColumn object at the mouse postion.
										ListColumnInternal itDrag = Columns[_iHotColumnIndex] as ListColumnInternal;
										// Get the column index that is at the mouse position.
										int iNewIndex = it.DisplayIndex;
										// The target display index is the marked column's index,
										// +1 for an insert-right marker, and -1 when the dragged
										// column currently sits before it, because removing it
										// shifts the rest left. For example, dragging display 1 to
										// the right of display 3 gives 4 - 1 = 3; dragging display
										// 4 to the left of display 1 gives 1.
										if (it.Indicator == ColumnIndicator.InsertRight)
										{
											iNewIndex++;
										}
										if (itDrag.DisplayIndex < iNewIndex)
										{
											iNewIndex--;
										}
										if (iNewIndex > -1 && iNewIndex < Columns.Count)
										{
											itDrag.DisplayIndex = iNewIndex;
											bUpdate = true;
										}
										if (bUpdate)
										{
											// Repaints from the leftmost of the two columns across
											// the whole drawable width and height.
											Rectangle rcUnion = itDrag.Bounds;
											rcUnion.X = Math.Min(itDrag.Bounds.X, it.Bounds.X);
											rcUnion.Height = _iDrawableHeight;
											rcUnion.Width += _iDrawableWidth;
											rcUnion.Inflate(2, 2);
											reg.Union(rcUnion);
										}
									}
									it.Indicator = ColumnIndicator.Default;
									// Only the first marked column is used.
									break;
								}
							}

							// Adds the header strip to the repaint area.
							reg.Union(InvalidateRow(-1, true));
						}
						else if (this.GetRowIndexAt(e.Y) == RowIndex_Columns && this.GetColumnIndexAt(e.X, e.Y) == _iHotColumnIndex)
						{
							// A header click without a drag toggles the direction when this is
							// already the sort column.
							Sort(_iHotColumnIndex, true);
						}
					}
					ReleaseMouseStates();
				}
				else
				{
					ReleaseMouseStates();
				}

				Invalidate(reg);
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
			finally
			{
				// Mouse capture is released in finally, even after an error.
				Capture = false;
				base.OnMouseUp(e);
			}
		}

		/// <summary>
		/// Resets every drag, resize and press flag; later moves then act as plain hovering.
		/// </summary>
		private void ReleaseMouseStates()
		{
			IndicatedColumns.Clear();
			DraggingColumns.Clear();
			_bColMouseDown = false;
			_bColSizing = false;
			_bRowDragging = false;
			_bRowMouseDown = false;
			_ptMouseMovePrev = Point.Empty;
		}

		/// <summary>
		/// Drag state is cleared after a drop even if the base handler throws.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			try
			{
				base.OnDragDrop(drgevent);
			}
			finally
			{
				ReleaseMouseStates();
			}
		}

		public void AutosizeColumns()
		{
			for (int i = 0; i < this.Columns.Count; i++)
			{
				this.AutosizeColumn(i);
			}
		}

		/// <summary>
		/// The width becomes the widest header or cached field text plus 8 pixels. Only the cached
		/// rows are measured, not the whole list. Fields are read by the column's data position.
		/// </summary>
		public void AutosizeColumn(int iColumnIndex)
		{
			ListColumnInternal it = Columns[iColumnIndex] as ListColumnInternal;
			Rectangle rc = it.Bounds;

			const int iMargin = 8;

			int iColWidth = TextRenderer.MeasureText(it.Text, this.Font).Width + iMargin;

			// Fetches the visible rows if nothing is cached yet.
			if (CachedRows == null)
			{
				SyncCacheToView();
			}

			for (int i = 0; i < (CachedRows != null ? CachedRows.Count : 0); i++)
			{
				string sField = ((ListRowInternal)CachedRows[i]).Fields[iColumnIndex].Text;
				iColWidth = Math.Max(iColWidth, TextRenderer.MeasureText(sField, this.Font).Width + iMargin);
			}

			it.Width = iColWidth;
			it.Bounds.Width = iColWidth;

			// Repaints from the column's left edge to the right edge of the view, full height, and
			// then recomputes the scrollbars for the new line width.
			rc.Width += _iDrawableWidth;
			rc.Height = _iDrawableHeight;

			Invalidate(rc);

			PrepareScrollbars(true);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				// Focus and capture come first, so key input and mouse-up reach this control.
				Focus();
				Capture = true;
				_bColMouseDown = false;

				_ptMouseDown = e.Location;
				// A single left press while the cursor shows VSplit, which OnMouseMove sets near a
				// column's right edge, starts a resize.
				if (e.Clicks == 1 && Cursor == Cursors.VSplit && e.Button == MouseButtons.Left)
				{
					_bColSizing = true;
				}
				else
				{
					int iHotRowIndex = GetRowIndexAt(e.Y);
					if (iHotRowIndex == RowIndex_Columns && e.Button == MouseButtons.Left)
					{
						// A double-click on a header splitter autosizes that column.
						if (e.Clicks == 2 && _iHotColumnIndex > -1 && Cursor == Cursors.VSplit)
						{
							this.AutosizeColumn(_iHotColumnIndex);
						}
						else
						{
							if (_iHotColumnIndex > -1)
							{
								_bColMouseDown = true;
								if (AllowColumnReorder)
								{
									// Records the grab offset and the dragged column, so that
									// OnMouseMove and OnPaint can float the header.
									_iDragColumnMouseOffset = e.X - ((ListColumnInternal)Columns[_iHotColumnIndex]).Bounds.X;
									DraggingColumns.Add(Columns[_iHotColumnIndex]);
								}
							}
						}
					}
					else if (iHotRowIndex != RowIndex_Error)
					{
						// The hit-test may return a row outside the cache; fetching it may scroll.
						ListRow it = GetRowForIndex(iHotRowIndex);

						if (it == null)
						{
							return;
						}

						_bRowMouseDown = true;
						_ptMouseDown = e.Location;

						if (!ReadOnly && CheckBoxes)
						{
							// A press left of the check area's right edge (glyph width plus both
							// paddings) toggles the check. If the row is selected, every other
							// selected row copies the new state and the selection is left as it
							// is.
							if (e.X < (_iCheckBoxWidth + this._iCheckBoxBuffer * 2))
							{
								it.Checked = !it.Checked;

								if (it.Selected)
								{
									foreach (ListRowInternal itTest in SelectedRows)
									{
										if (it != itTest)
										{
											itTest.Checked = it.Checked;
										}
									}
									base.OnMouseDown(e);
									return;
								}
							}
						}

						// The pressed row becomes the focus row for later key navigation.
						_iCurrentIndex = iHotRowIndex;

						// With several rows selected, only the left button changes the selection,
						// so a right-click keeps a multi-selection for a context menu.
						if (SelectedRows.Count < 2 || e.Button == MouseButtons.Left)
						{
							try
							{
								ProtectedStateChange = true;
								Region rgOld = SelectedRegion();
								// A press without Shift resets both anchors to the pressed row.
								bool bShiftKeyIsPressed = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
								if (!bShiftKeyIsPressed)
								{
									this.iShiftStartIndex = -1;
									_iStartIndex = iHotRowIndex;
								}
								bool bControlKeyPressed = (Control.ModifierKeys & Keys.Control) == Keys.Control;
								// Adding to the selection needs MultiSelect, an existing selection
								// and Shift or Ctrl; otherwise the selection is cleared first.
								bool bMultipleSelOp = this._bMultiSelect && SelectedRows.Count > 0 && (bShiftKeyIsPressed || bControlKeyPressed);
								bool bChanged = false;

								if (!bMultipleSelOp)
								{
									SelectedRows.Clear();
								}

								// The range runs from the most recently added selected row to the
								// pressed row, skipping the Shift anchor. For example, anchor 5
								// and a Shift-click on 8 select 6..8. A following Shift-click on
								// 10 finds the anchor outside 8..10 and selects 9..10. The loop
								// only sets Selected; rows outside the new range keep their state.
								if (bMultipleSelOp & bShiftKeyIsPressed)
								{
									int iFirstSelection = SelectedRows[SelectedRows.Count - 1].Index;
									int iDestination = it.Index;
									int iDirection = Math.Sign(iDestination - iFirstSelection);

									if (this.iShiftStartIndex == -1)
									{
										this.iShiftStartIndex = iFirstSelection;
									}

									int iRow = iFirstSelection;

									bool bAnchorOutsideRange = (this.iShiftStartIndex < iFirstSelection && this.iShiftStartIndex < iDestination)
											|| (this.iShiftStartIndex > iFirstSelection && this.iShiftStartIndex > iDestination);

									if (bAnchorOutsideRange)
									{
										iRow += iDirection;
									}

									while (iRow != iDestination + iDirection)
									{
										if (iRow != this.iShiftStartIndex)
										{
											it = GetRowForIndex(iRow);
											if (!it.Selected)
											{
												it.Selected = true;
												bChanged = true;
											}
										}

										iRow += iDirection;
									}
								}
								else if (bControlKeyPressed && !bShiftKeyIsPressed)
								{
									// Ctrl toggles only the pressed row.
									if (!it.Selected)
									{
										it.Selected = true;
										bChanged = true;
									}
									else
									{
										it.Selected = false;
										bChanged = true;
									}
								}
								else
								{
									// A plain press selects the pressed row after the Clear above.
									if (!it.Selected)
									{
										it.Selected = true;
										bChanged = true;
									}
								}

								// Per-row events are suppressed here, so at most one
								// SelectedIndexChanged fires per press.
								if (bChanged) { OnSelectedIndexChanged(); }
								rgOld.Union(SelectedRegion());
								Invalidate(rgOld);
							}
							finally
							{
								ProtectedStateChange = false;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}

			base.OnMouseDown(e);
		}

		/// <summary>
		/// Area where the floating header was last drawn, inflated by the move sensitivity; Empty
		/// when no header is being dragged.
		/// </summary>
		private Rectangle GetDragColPreviousRegion
		{
			get
			{
				if (!_ptMouseMovePrev.IsEmpty && DraggingColumns != null && DraggingColumns.Count > 0)
				{
					Rectangle rcUnionColPrevDraggingPos = GetDraggingColumnPosForMousePos(DraggingColumns[0] as ListColumnInternal, _ptMouseMovePrev);
					rcUnionColPrevDraggingPos.Inflate(_iMoveSensitivity, _iMoveSensitivity);
					return rcUnionColPrevDraggingPos;
				}
				return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Builds one repaint area per move: the old floating header, the old hot row and whatever
		/// the current mode changes.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			try
			{
				using Region rgUpdate = new Region(Rectangle.Empty);

				rgUpdate.Union(GetDragColPreviousRegion);
				_ptMouseMovePrev = e.Location;

				if (_bEnableHotRowTracking)
				{
					if (_iHotRowIndex != -1) { rgUpdate.Union(InvalidateRow(_iHotRowIndex, true)); }
				}

				// The hot row is cleared on every move and set again only by the hover branch
				// below.
				_iHotRowIndex = -1;

				if (_bColSizing)
				{
					// Resizing stops once the left button is up or no column is hot.
					if (_iHotColumnIndex == -1 || e.Button != MouseButtons.Left)
					{
						_bColSizing = false;
						return;
					}
					else
					{
						ListColumnInternal coldim = Columns[_iHotColumnIndex] as ListColumnInternal;

						// The new width is the mouse x minus the column's left edge, and must
						// exceed 3 pixels. For example, left 100 and mouse 160 give 60.
						int iNewColumnWidth = e.X - coldim.Bounds.X;

						if (iNewColumnWidth > 3)
						{
							Rectangle rcBefore = coldim.Bounds;
							coldim.Width = iNewColumnWidth;
							coldim.Bounds.Inflate(iNewColumnWidth - coldim.Bounds.Width, 0);
							PrepareScrollbars(true);

							rcBefore.Height = _iDrawableHeight;
							rcBefore.Width += _iDrawableWidth;
							rcBefore.Inflate(2, 2);
							rgUpdate.Union(rcBefore);
						}
					}
				}
				else if (_bColMouseDown && _iHotColumnIndex > -1)
				{
					if (AllowColumnReorder)
					{
						// A header drag starts only after the mouse has moved more than
						// _iMoveSensitivity pixels horizontally from the press.
						if (Math.Abs(_ptMouseDown.X - e.X) > _iMoveSensitivity)
						{
							if (DraggingColumns != null && DraggingColumns.Count > 0)
							{
								Rectangle rcUnionColDraggingPos = GetDraggingColumnPosForMousePos(DraggingColumns[0] as ListColumnInternal, e.Location);
								rcUnionColDraggingPos.Inflate(_iMoveSensitivity, _iMoveSensitivity);
								rgUpdate.Union(rcUnionColDraggingPos);
							}

							foreach (ListColumnInternal it in Columns)
							{
								Rectangle rc = it.Bounds;

								// Each column's hit area spans from the header top to 120 pixels
								// below the header bottom, so the drop marker keeps working
								// slightly below the header. The left half of a column gives
								// insert-left, the right half insert-right.
								rc.Inflate(0, 60);
								rc.Offset(0, 60);

								if (rc.Contains(e.X - 1, e.Y))
								{
									foreach (ListColumnInternal col in IndicatedColumns)
									{
										col.Indicator = ColumnIndicator.Default;
									}
									IndicatedColumns.Clear();

									if (e.X < (rc.X + (rc.Width / 2)))
									{
										it.Indicator = ColumnIndicator.InsertLeft;
									}
									else
									{
										it.Indicator = ColumnIndicator.InsertRight;
									}
									IndicatedColumns.Add(it);
								}
							}

							rgUpdate.Union(ColumnsBounds);
						}
					}
				}
				else if (AllowDrop && _bRowMouseDown && e.Button == MouseButtons.Left && !_bRowDragging)
				{
					// A row drag starts once the mouse moves more than half a line vertically from
					// the press, and RowDrag fires once per press with the row under the press
					// point.
					if (Math.Abs(_ptMouseDown.Y - e.Y) > _iLineHeight / 2)
					{
						_bRowDragging = true;
						OnRowDrag(new ItemDragEventArgs(e.Button, this.GetRowAt(_ptMouseDown.Y)));
					}
				}
				else
				{
					// Plain hover: the header sets the hot column and, within 4 pixels left of a
					// column's right edge, the splitter cursor; rows set the hot row when hot
					// tracking is on.
					int iMouseOverRowIndex = GetRowIndexAt(e.Y);

					if (iMouseOverRowIndex == RowIndex_Columns)
					{
						_iHotColumnIndex = GetColumnIndexAt(e.X, e.Y);
						if (_iHotColumnIndex >= 0)
						{
							ListColumnInternal coldim = Columns[_iHotColumnIndex] as ListColumnInternal;
							const int iVThresh = 4;
							Rectangle rc = new Rectangle(coldim.Bounds.X + coldim.Bounds.Width, coldim.Bounds.Y, iVThresh, coldim.Bounds.Height);
							rc.Offset(-iVThresh, 0);
							if (rc.Contains(e.Location))
							{
								Cursor = Cursors.VSplit;
								return;
							}
						}
					}
					else
					{
						if (_bEnableHotRowTracking)
						{
							_iHotRowIndex = iMouseOverRowIndex;
							rgUpdate.Union(InvalidateRow(_iHotRowIndex, true));
						}
						_iHotColumnIndex = -1;
					}

					Cursor = Cursors.Default;
				}

				Invalidate(rgUpdate);
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Clears hot tracking and repaints the parts whose look depends on focus; selected rows
		/// turn grey when the control is not focused.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			_iHotRowIndex = -1;
			_iHotColumnIndex = -1;

			InvalidateFocus();
			base.OnLostFocus(e);
		}

		/// <summary>
		/// Repaints the focus-dependent parts, so selected rows return to their focused colours.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			InvalidateFocus();
			base.OnGotFocus(e);
		}

		/// <summary>
		/// Sort treats true as "the rows were reordered" and false as "not sorted". This base
		/// version throws when sorting is enabled and returns false otherwise.
		/// </summary>
		protected virtual bool SortList()
		{
			if (_bSortingEnabled)
			{
				throw new NotImplementedException("Sort not implemented on virtual list.");
			}

			return false;
		}

		/// <summary>
		/// Applies the current column and direction again, even though nothing changed.
		/// </summary>
		public void ReSort()
		{
			Sort(_iSortColumn, false, true);
		}

		public void Sort()
		{
			Sort(_iSortColumn);
		}

		public void Sort(int iSortColumn)
		{
			Sort(iSortColumn, false);
		}

		public void Sort(int iSortColumn, bool bToggleDirection)
		{
			Sort(iSortColumn, bToggleDirection, false);
		}

		/// <summary>
		/// Chooses the direction. On the same column it either toggles or keeps the direction, and
		/// returns unless forced. On a new column it goes back to ascending when a column was
		/// sorted before; from unsorted (-1) it keeps the current direction.
		/// </summary>
		public void Sort(int iSortColumn, bool bToggleDirection, bool bForceReSort)
		{
			if (_bSortingEnabled)
			{
				enmSortDirection enmDirection = _SortDirection;

				if (_iSortColumn == iSortColumn)
				{
					if (bToggleDirection)
					{
						enmDirection = (_SortDirection == enmSortDirection.Ascending ? enmSortDirection.Descending : enmSortDirection.Ascending);
					}
					else if (!bForceReSort)
					{
						return;
					}
				}
				else if (_iSortColumn != -1)
				{
					enmDirection = enmSortDirection.Ascending;
				}
				this.Sort(iSortColumn, enmDirection);
			}
		}

		public void Sort(int iSortColumn, enmSortDirection enmDirection)
		{
			if (_bSortingEnabled)
			{
				// Column numbers outside Columns are ignored.
				if (iSortColumn >= 0 && iSortColumn < this.Columns.Count)
				{
					bool bColIndexChange = (iSortColumn != _iSortColumn);

					bool bSortDirChange = enmDirection != _SortDirection;

					SortColumnChangingEventArgs args = new SortColumnChangingEventArgs(iSortColumn, enmDirection);

					// SortColumnChanging fires only for a real change of column or direction, and
					// its args decide the final values.
					if (bColIndexChange || bSortDirChange)
					{
						OnSortColumnChanging(args);
					}

					_SortDirection = args.SortDirectionNew;

					_iSortColumn = args.iSortColumnNew;

					// On success the cache is dropped and refetched, so the new order shows. On
					// failure the list is marked unsorted, while the chosen direction is kept.
					if (SortList())
					{
						ClearCachedRows(true);
						int iOffsetDummy = 0;
						SyncCacheToView(ref iOffsetDummy);
						Invalidate();
					}
					else
					{
						_iSortColumn = -1;
					}
				}
			}
		}

		public int SortDataIndex
		{
			get
			{
				return GetSortDataIndex(_iSortColumn);
			}
		}

		/// <summary>
		/// Unsorted (-1) falls back to the first column. Type-ahead compares the field at the
		/// returned position.
		/// </summary>
		public int GetSortDataIndex(int iSortColumn)
		{
			if (iSortColumn == -1)
			{
				return Columns[0].Index;
			}
			return Columns[iSortColumn].Index;
		}

		/// <summary>
		/// With several rows selected everything is repainted. Otherwise the region becomes the
		/// 2-pixel frame between ClientRectangle and DisplayRectangle, plus the one selected row if
		/// there is one.
		/// </summary>
		private void InvalidateFocus()
		{
			Region reg = new Region(DisplayRectangle);
			if (SelectedRows.Count > 1)
			{
				reg.Union(ClientRectangle);
			}
			else
			{
				reg.Complement(ClientRectangle);
				if (SelectedRows.Count == 1)
				{
					reg.Union(SelectedRows[0].RowBounds);
				}
			}

			Invalidate(reg);
		}

		/// <summary>
		/// For a non-negative index this returns the invalidation bounds of the cached row at
		/// _iHotRowIndex, without scrolling, or Empty if that row is not cached. For a negative
		/// index it returns the header strip. When bJustReturnBounds is true nothing is invalidated
		/// here, and the caller adds the bounds to its own region.
		/// </summary>
		private Rectangle InvalidateRow(int iIndex, bool bJustReturnBounds)
		{
			if (iIndex >= 0)
			{
				ListRowInternal row = (ListRowInternal)GetRowForIndex(this._iHotRowIndex, false);
				if (row != null)
				{
					if (!bJustReturnBounds)
					{
						row.Invalidate();
					}
					return row.InvalidationBounds;
				}
				return Rectangle.Empty;
			}

			if (!bJustReturnBounds)
			{
				Invalidate(ColumnsBounds);
			}

			return ColumnsBounds;
		}

		/// <summary>
		/// The client area shrunk by 2 pixels on each side for the border. For example, 300x200
		/// gives (2,2,296,196). The result is also stored in _insideClientRectangle.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				this._insideClientRectangle = base.DisplayRectangle;

				if (!_insideClientRectangle.IsEmpty)
				{
					_insideClientRectangle.Inflate(-2, -2);
				}

				return _insideClientRectangle;
			}
		}

		/// <summary>
		/// Paints in layers: the cached rows (or the empty-list message), then blank filler rows
		/// down to the bottom of the view, then the header strip over the rows, the floating
		/// dragged header, a grey overlay when disabled or read-only, and finally the border.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			try
			{
				// In the designer only the type and control name are drawn.
				if (this.DesignMode)
				{
					string sType = this.GetType().Name;
					sType = sType + "- (" + this.Name + ")";

					pe.Graphics.DrawString(sType, this.Font, SystemBrushes.WindowText, new Point(4, 4));
					return;
				}
				else
				{
					Rectangle rcClip = Rectangle.Ceiling(pe.Graphics.Clip.GetBounds(pe.Graphics));
					int X = 0;
					int Left = DisplayRectangle.Left, Top = DisplayRectangle.Top;
					int iColumnX = Left;
					// Horizontal scrolling shifts every column left by the scroll value.
					if (this.Controls.Count > 0 && _hsc.Visible)
					{
						iColumnX = -_hsc.Value + Left;
						Left = iColumnX;
					}
					ListColumnInternal oCheckColumn = null;
					if (!this.HideColumnHeaders && CheckBoxes)
					{
						// With headers hidden oCheckColumn stays null, so the row loops below draw
						// no check cells.
						_iCheckBoxWidth = Math.Max(10, TextRenderer.MeasureText(this.CheckColumnText, this.Font).Width);
						Rectangle coldim = new Rectangle(Left, Top, _iCheckBoxWidth + (_iCheckBoxBuffer * 2), _iLineHeight);
						X += coldim.Width;
						if (coldim.IntersectsWith(this.DisplayRectangle))
						{
							oCheckColumn = new ListColumnInternal(null) { Bounds = coldim, Text = this.CheckColumnText, TextAlign = HorizontalAlignment.Center };
						}
						Left += coldim.Width;
					}

					int iOffset = 1;
					if (this.HideColumnHeaders) { iOffset = 0; }

					// Syncing under protection keeps the selection and check carry-over in
					// UpdateCache from repainting or raising events during paint. The previous
					// value is restored, so an outer protected block stays protected.
					bool bStateChangeSaved = ProtectedStateChange;
					try
					{
						ProtectedStateChange = true;
						// Top receives the pixel offset of the first visible row from the
						// hit-test. With line height 16 and vertical scroll 40: (17+40)/16 = 3,
						// offset (57 % 16) - 1 = 8, so Top becomes -8 + 2 = -6. With no vertical
						// bar the offset stays 0 and Top is 2.
						SyncCacheToView(ref Top);
					}
					finally
					{
						ProtectedStateChange = bStateChangeSaved;
					}
					Top = -Top;
					Top += 2;

					int iCachedRows = 0;
					if (CachedRows != null)
					{
						iCachedRows = CachedRows.Count;
					}

					int Y = 0; // For use outside the scope of our next two for loops!

					if (iCachedRows > 0)
					{
						ListRowInternal row;
						ListFieldInternal sub;
						bool bRowDrawn = false;

						for (int i = 0; i < iCachedRows; i++)
						{
							Left = iColumnX;
							// Row i is placed below the header line when headers are shown, plus 2
							// pixels.
							Y = Top + ((_iLineHeight * (i + iOffset)) + 2);
							bRowDrawn = false;

							row = (ListRowInternal)OnRetrieveVirtualRow(new DGRetrieveVirtualRowEventArgs(_iVisibleStartIndex + i));
							for (int j = 0; j < this.Columns.Count; j++)
							{
								// Columns are drawn in display order, while each field is taken
								// from the column's data position.
								ListColumn dim = Columns.OrderedColumns[j];

								int k = dim.Index;

								sub = (ListFieldInternal)row.Fields[k];

								if (j == 0)
								{
									// Row bounds start at x 0 and are one pixel shorter than a
									// line, which leaves room for the row line.
									row.RowBounds = new Rectangle(0, Y, _iDrawableWidth, _iLineHeight - 1);
									if (!bRowDrawn)
									{
										if (row.RowBounds.IntersectsWith(rcClip))
										{
											// When the row background is drawn, the fields skip
											// drawing it again.
											bRowDrawn = OnDrawRow(pe.Graphics, row, row.RowBounds);
										}
									}

									if (CheckBoxes && oCheckColumn != null)
									{
										Rectangle rcCheck = new Rectangle(Left, Y, oCheckColumn.Bounds.Width, _iLineHeight - 1);
										if (rcCheck.IntersectsWith(rcClip))
										{
											OnDrawCheckItem(pe.Graphics, rcCheck, row);
										}
										Left += rcCheck.Width;
									}
								}

								sub.Bounds = new Rectangle(Left, Y, dim.Width, _iLineHeight - 1);

								if (sub.Bounds.IntersectsWith(rcClip))
								{
									OnDrawField(pe.Graphics, sub, dim.TextAlign, bRowDrawn);
								}
								Left += dim.Width;
							}
						}
					}
					else
					{
						using (Font fontEmptyListMessage = new Font(this.Font.FontFamily, 16, FontStyle.Regular))
						{
							using (StringFormat fmt = (StringFormat)StringFormat.GenericTypographic.Clone())
							{
								fmt.Alignment = StringAlignment.Center;
								fmt.LineAlignment = StringAlignment.Center;
								// While refreshing, a non-empty RefreshMessage is shown; otherwise
								// EmptyMessage is shown, centred in a 16-point font of the
								// control's family.
								pe.Graphics.DrawString(_bRefreshingNow ? !String.IsNullOrEmpty(this.RefreshMessage) ? this.RefreshMessage : this.EmptyMessage : this.EmptyMessage, fontEmptyListMessage, SystemBrushes.WindowText, DisplayRectangle, fmt);
							}
						}
					}

					// Blank rows fill the view below the last data row, so BAR shading and row
					// lines continue to the bottom. These row objects are temporary and belong to
					// no collection.
					if (iCachedRows > 0)
					{
						int iLastRowIndex = 0;
						ListRowInternal row;
						ListFieldInternal sub;
						bool bRowDrawn = false;

						iLastRowIndex = _iVisibleStartIndex + iCachedRows - 1;

						// Starts from the y of the last data row and stops once another line would
						// pass the drawable height.
						while (Y + _iLineHeight < _iDrawableHeight)
						{
							Y = Top + ((_iLineHeight * (++iLastRowIndex + iOffset)) + 2);
							Left = iColumnX;
							bRowDrawn = false;

							row = new ListRowInternal(this);
							row.Index = iLastRowIndex;
							for (int j = 0; j < this.Columns.Count; j++)
							{
								ListColumn dim = this.Columns.OrderedColumns[j];

								if (j == 0)
								{
									row.RowBounds = new Rectangle(0, Y, _iDrawableWidth, _iLineHeight - 1);
									if (!bRowDrawn)
									{
										if (row.RowBounds.IntersectsWith(rcClip))
										{
											bRowDrawn = OnDrawRow(pe.Graphics, row, row.RowBounds);
										}
									}
									if (CheckBoxes && oCheckColumn != null)
									{
										Rectangle rcCheck = new Rectangle(Left, Y, oCheckColumn.Bounds.Width, _iLineHeight - 1);
										if (rcCheck.IntersectsWith(rcClip))
										{
											sub = new ListFieldInternal(row);
											sub.Bounds = rcCheck;
											OnDrawField(pe.Graphics, sub, HorizontalAlignment.Left, bRowDrawn);
										}
										Left += oCheckColumn.Bounds.Width;
									}
								}

								sub = new ListFieldInternal(row);
								sub.Bounds = new Rectangle(Left, Y, dim.Width, _iLineHeight - 1);
								if (sub.Bounds.IntersectsWith(rcClip))
								{
									OnDrawField(pe.Graphics, sub, dim.TextAlign, bRowDrawn);
								}
								Left += dim.Width;
							}
						}

					}

					// The header is drawn after the rows, so it covers rows scrolled under it.
					if (!this.HideColumnHeaders)
					{
						Left = iColumnX;
						Top = DisplayRectangle.Top;

						bool bColDrawn = false;

						// The strip background is drawn first; when it is drawn, the cells skip
						// their own background.
						if (this.Columns.Count > 0 || CheckBoxes)
						{
							bColDrawn = OnDrawColumnRow(pe.Graphics, ColumnsBounds);
						}

						if (CheckBoxes && oCheckColumn != null)
						{
							X += oCheckColumn.Bounds.Width;

							if (oCheckColumn.Bounds.IntersectsWith(rcClip))
							{
								OnDrawColumn(pe.Graphics, oCheckColumn, bColDrawn);
							}

							Left += oCheckColumn.Bounds.Width;
						}

						for (int li = 0; li < this.Columns.Count; li++)
						{
							ListColumnInternal coldim = (ListColumnInternal)Columns.OrderedColumns[li];
							X += coldim.Width;
							// Header bounds are stored at paint time. Every column hit-test and
							// the mouse handlers rely on the bounds from the last paint.
							coldim.Bounds = new Rectangle(Left, Top, coldim.Width, _iLineHeight);
							if (coldim.Bounds.IntersectsWith(rcClip))
							{
								OnDrawColumn(pe.Graphics, coldim, bColDrawn);
							}
							Left += coldim.Width;
						}

						// While the mouse is more than _iMoveSensitivity pixels from the press
						// point, the dragged header is drawn at the mouse with its bounds swapped
						// in temporarily and then restored.
						if (DraggingColumns.Count > 0)
						{
							Point ptMouse = this.PointToClient(Control.MousePosition);
							if (Math.Abs(ptMouse.X - _ptMouseDown.X) > _iMoveSensitivity)
							{
								for (int i = 0; i < DraggingColumns.Count; i++)
								{
									ListColumnInternal col = (ListColumnInternal)DraggingColumns[i];
									Rectangle rcOld = col.Bounds;
									col.Bounds = GetDraggingColumnPosForMousePos(col, ptMouse);
									OnDrawColumn(pe.Graphics, col, true, bColDrawn);
									col.Bounds = rcOld;
								}
							}
						}
					}

					if (!this.Enabled || this.ReadOnly)
					{
						// Alpha 80 lets the rows show through the grey overlay.
						Color colorDraw = Color.FromArgb(80, SystemColors.Control);

						using (Brush brushColor = new SolidBrush(colorDraw))
						{
							pe.Graphics.FillRectangle(brushColor, this.DisplayRectangle);
						}
					}
					// The clip is reset to the whole client area, so the border is drawn even when
					// only part of the control was invalidated.
					pe.Graphics.SetClip(ClientRectangle, CombineMode.Replace);
					Utils.DrawControlBorder(pe.Graphics, this, ClientRectangle, this.Focused, this.BorderStyle);
				}
			}
			catch (Exception ex)
			{
				DGControlErrors.OnError(this, ex);
			}
			base.OnPaint(pe);
		}

		/// <summary>
		/// The column's rectangle with its top-left moved to the mouse, then shifted left by the
		/// grab offset. For example, offset 20 and mouse (150,8) give x 130 and y 8.
		/// </summary>
		private Rectangle GetDraggingColumnPosForMousePos(ListColumnInternal coldrag, Point ptMouse)
		{
			Rectangle rc = coldrag.Bounds;
			rc.Location = ptMouse;
			rc.Offset(-_iDragColumnMouseOffset, 0);
			return rc;
		}

		/// <summary>
		/// Updates the Cached Rows List to match the visible rows
		/// </summary>
		protected void SyncCacheToView()
		{
			int iOffsetDummy = 0;
			SyncCacheToView(ref iOffsetDummy);
		}

		/// <summary>
		/// Hit-tests the first pixel of the first data row (1 without headers, line height + 1 with
		/// them) to find the top visible row, then refreshes the cache from there; iOffset returns
		/// that row's pixel offset.
		/// </summary>
		private void SyncCacheToView(ref int iOffset)
		{
			int iRawIndex = 0;
			int iPageTop = this.HideColumnHeaders ? 1 : _iLineHeight + 1;
			this.GetRowIndexAndOffsetAt(iPageTop, ref iRawIndex, ref iOffset);

			UpdateCache(iRawIndex);
		}

		/// <summary>
		/// Fetches rows start..start+N, where N is the number of whole lines in the view, minus one
		/// for the header, and the end is clamped to the last row. With drawable height 200 and
		/// line height 16, N is 11; start 95 with 100 rows gives 95..99. With an empty list nothing
		/// is done and CachedRows keeps what it held.
		/// </summary>
		private void UpdateCache(int iVisibleStartIndex)
		{
			if (this.VirtualListSize > 0)
			{
				int iVisibleEndIndex = 0;
				int iNumberToCache = _iDrawableHeight / _iLineHeight;
				if (!this.HideColumnHeaders)
				{
					iNumberToCache--;
				}

				iVisibleEndIndex = iVisibleStartIndex + iNumberToCache;
				if (iVisibleEndIndex >= this.VirtualListSize)
				{
					iVisibleEndIndex -= iVisibleEndIndex - (this.VirtualListSize - 1);
				}

				// Fetches only when the cache is null or the range changed.
				if ((CachedRows == null) || iVisibleEndIndex != _iVisibleEndIndex || iVisibleStartIndex != _iVisibleStartIndex)
				{
					_iVisibleStartIndex = iVisibleStartIndex;
					_iVisibleEndIndex = iVisibleEndIndex;

					this.CachedRows = this.GetRowsFromCache(new DGCacheVirtualRowsEventArgs(_iVisibleStartIndex, _iVisibleEndIndex));
					// A null result leaves CachedRows null and skips the carry-over below.
					if (this.VirtualListSize > 0 && this.CachedRows == null) { return; }

					int selectedRows = this.SelectedRows.Count;
					int matchedRowCount = 0;
					// SelectedRows may still hold row objects from an earlier fetch. Each one with
					// the same Index as a new row is removed, and the new row is marked selected
					// instead. The search stops once every selected row has been matched.
					if (this.CacheSelected && selectedRows > 0)
					{
						for (int i = 0; i < this.CachedRows.Count; i++)
						{
							ListRowInternal row = (ListRowInternal)this.CachedRows[i];
							for (int j = 0; j < selectedRows; j++)
							{
								ListRow selectedRow = this.SelectedRows[j];
								if (selectedRow.Index == row.Index && selectedRow != row)
								{
									this.SelectedRows.Remove(selectedRow);
									row.Selected = true;
									matchedRowCount++;
								}
							}

							if (matchedRowCount == selectedRows)
							{
								break;
							}
						}
					}

					// Same carry-over for checked rows.
					var checkedRows = this.CheckedRows.Count;
					matchedRowCount = 0;
					if (this.CacheChecked && checkedRows > 0)
					{
						for (int i = 0; i < this.CachedRows.Count; i++)
						{
							ListRowInternal row = (ListRowInternal)this.CachedRows[i];
							for (int j = 0; j < checkedRows; j++)
							{
								ListRow checkedRow = this.CheckedRows[j];
								if (checkedRow.Index == row.Index && checkedRow != row)
								{
									this.CheckedRows.Remove(checkedRow);
									row.Checked = true;
									matchedRowCount++;
								}
							}

							if (matchedRowCount == checkedRows)
							{
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a column in place, not floating.
		/// </summary>
		protected internal virtual void OnDrawColumn(Graphics g, ListColumnInternal column, bool bColDrawn)
		{
			this.OnDrawColumn(g, column, false, bColDrawn);
		}

		protected virtual void OnDrawColumn(Graphics g, ListColumnInternal column, bool bFloat, bool bColDrawn)
		{
			Brush brushColumn = null;
			bool bDispose = false;
			try
			{
				if (bFloat)
				{
					// A floating header is drawn only while the left button is held; otherwise the
					// press flag is cleared and nothing is drawn.
					if ((MouseButtons & MouseButtons.Left) != MouseButtons.Left)
					{
						_bColMouseDown = false;
						return;
					}

					if (Application.RenderWithVisualStyles)
					{
						brushColumn = new LinearGradientBrush(column.Bounds.Location,
						 new Point(column.Bounds.Left, column.Bounds.Bottom), SystemColors.ControlLight, Color.FromArgb(200, Color.SteelBlue));
						bDispose = true;
					}
					else
					{
						brushColumn = new SolidBrush(Color.FromArgb(200, Color.LightSteelBlue));
						bDispose = true;
					}

					g.FillRectangle(brushColumn, column.Bounds);
					g.DrawRectangle(SystemPens.ControlText, column.Bounds);
				}
				else
				{
					// Draws the cell background only when the strip behind it was not drawn.
					if (!bColDrawn)
					{
						if (Application.RenderWithVisualStyles)
						{
							brushColumn = new LinearGradientBrush(column.Bounds.Location,
							 new Point(column.Bounds.Left, column.Bounds.Bottom + 1),
							 SystemColors.ControlLightLight, ControlPaint.Light(SystemColors.ControlDark));
							bDispose = true;
						}
						else
						{
							brushColumn = SystemBrushes.Control;
						}

						g.FillRectangle(brushColumn, column.Bounds);
						g.DrawRectangle(SystemPens.ControlText, column.Bounds);
					}
				}
			}
			finally
			{
				if (bDispose && brushColumn != null)
				{
					brushColumn.Dispose();
				}
			}

			Rectangle rcText = column.Bounds;

			int iTextPad = 1;

			if (_bSortingEnabled)
			{
				if (_iSortColumn > -1 && _iSortColumn == column.Index)
				{
					// The sort column gets a small triangle at its right edge. Ascending: points
					// (R-3,T+7), (R-9,T+7), (R-6,T+4), apex up. Descending: (R-3,T+4), (R-9,T+4),
					// (R-6,T+7), apex down. The text padding then grows to 4.
					int iHorzCenter = rcText.Right - 3;
					int iVertCenter = rcText.Top + 4;
					const int iDistFromPoint = 6;
					const int iVertAdjustment = 3;

					if (this._SortDirection == enmSortDirection.Ascending)
					{
						iVertCenter += iVertAdjustment;
						using (GraphicsPath grPath = new GraphicsPath())
						{
							grPath.AddPolygon(new Point[] {new Point(iHorzCenter, iVertCenter),
															new Point(iHorzCenter - iDistFromPoint, iVertCenter),
															new Point(iHorzCenter - iVertAdjustment, iVertCenter - iVertAdjustment)});
							g.FillPath(Brushes.Blue, grPath);
							g.DrawPath(Pens.Black, grPath);
						}
					}
					else
					{
						using (GraphicsPath grPath = new GraphicsPath())
						{
							grPath.AddPolygon(new Point[] {new Point(iHorzCenter, iVertCenter),
															new Point(iHorzCenter - iDistFromPoint, iVertCenter),
															new Point(iHorzCenter - iVertAdjustment, iVertCenter + iVertAdjustment)});
							g.FillPath(Brushes.Blue, grPath);
							g.DrawPath(Pens.Black, grPath);
						}
					}
					iTextPad += iDistFromPoint / 2;
				}
			}
			// The text area shrinks by the padding on both sides and moves left by it, so only the
			// right side loses space. With padding 4 the text runs from X to R-8, with padding 1
			// from X to R-2.
			rcText.Inflate(-iTextPad, 0);
			rcText.Offset(-iTextPad, 0);

			TextFormatFlags flags = TextFormatFlags.EndEllipsis |
					TextFormatFlags.NoPrefix |
					TextFormatFlags.SingleLine |
					TextFormatFlags.VerticalCenter |
					TextFormatFlags.PreserveGraphicsClipping;

			switch (column.TextAlign)
			{
				case HorizontalAlignment.Left:
					flags |= TextFormatFlags.Default;
					break;
				case HorizontalAlignment.Right:
					flags |= TextFormatFlags.Right;
					break;
				case HorizontalAlignment.Center:
					flags |= TextFormatFlags.HorizontalCenter;
					break;
			}

			TextRenderer.DrawText(g, column.Text, this.Font, rcText, SystemColors.ControlText, flags);

			Point ptCoordDownLeft;

			// Draws a 3D edge: a light line just inside the left edge and two dark lines at the
			// right.
			ptCoordDownLeft = column.Bounds.Location;
			ptCoordDownLeft.Offset(1, 1);

			Point ptCoordUpLeft = ptCoordDownLeft;
			ptCoordUpLeft.Offset(0, column.Bounds.Height - 2);

			g.DrawLine(SystemPens.ControlLightLight, ptCoordDownLeft, ptCoordUpLeft);

			ptCoordDownLeft.Offset(column.Bounds.Width - 1, 0);
			ptCoordUpLeft.Offset(column.Bounds.Width - 1, 0);

			g.DrawLine(SystemPens.ControlDark, ptCoordDownLeft, ptCoordUpLeft);

			ptCoordDownLeft.Offset(-1, 0);
			ptCoordUpLeft.Offset(-1, 0);

			g.DrawLine(SystemPens.ControlDarkDark, ptCoordDownLeft, ptCoordUpLeft);

			// During a drag the marked column gets a blue and light-blue double line on the side
			// where the dragged column will go.
			if (!bFloat && (column.Indicator == ColumnIndicator.InsertLeft || column.Indicator == ColumnIndicator.InsertRight))
			{
				if (column.Indicator == ColumnIndicator.InsertLeft)
				{
					ptCoordDownLeft = new Point(column.Bounds.Left + 1, rcText.Top);
					ptCoordUpLeft = new Point(column.Bounds.Left + 1, rcText.Bottom);
					g.DrawLine(Pens.Blue, ptCoordDownLeft, ptCoordUpLeft);

					ptCoordDownLeft.Offset(1, 0);
					ptCoordUpLeft.Offset(1, 0);

					g.DrawLine(Pens.LightBlue, ptCoordDownLeft, ptCoordUpLeft);
				}
				else
				{
					ptCoordDownLeft = new Point(column.Bounds.Right - 1, rcText.Top);
					ptCoordUpLeft = new Point(column.Bounds.Right - 1, rcText.Bottom);
					g.DrawLine(Pens.Blue, ptCoordDownLeft, ptCoordUpLeft);

					ptCoordDownLeft.Offset(-1, 0);
					ptCoordUpLeft.Offset(-1, 0);

					g.DrawLine(Pens.LightBlue, ptCoordDownLeft, ptCoordUpLeft);
				}
			}
		}

		/// <summary>
		/// Paints the row background behind the cell, draws the check glyph centred horizontally at
		/// the top of the cell, and adds a separator at its right edge.
		/// </summary>
		protected void OnDrawCheckItem(Graphics g, Rectangle rcCheckBounds, ListRowInternal item)
		{
			CheckBoxState cbState = CheckBoxState.UncheckedNormal;
			if (item.Checked)
			{
				cbState = CheckBoxState.CheckedNormal;
			}
			OnDrawRow(g, item, rcCheckBounds);
			Point ptLocation = rcCheckBounds.Location;
			ptLocation.Offset((rcCheckBounds.Width / 2) - (CheckBoxRenderer.GetGlyphSize(g, cbState).Width / 2), 0);
			CheckBoxRenderer.DrawCheckBox(g, ptLocation, cbState);
			Point pt1 = new Point(rcCheckBounds.Right, rcCheckBounds.Top);
			Point pt2 = new Point(rcCheckBounds.Right, rcCheckBounds.Bottom);
			g.DrawLine(SystemPens.ControlLight, pt1, pt2);
		}

		/// <summary>
		/// Fills the header strip. Returning true tells OnDrawColumn to skip each cell's own
		/// background; a zero-size strip returns false.
		/// </summary>
		protected virtual bool OnDrawColumnRow(Graphics g, Rectangle rcRowBounds)
		{
			if (rcRowBounds.Width > 0 && rcRowBounds.Height > 0)
			{
				Brush brushRow = null;
				bool bDispose = false;

				try
				{
					if (Application.RenderWithVisualStyles)
					{
						brushRow = new LinearGradientBrush(
							rcRowBounds.Location,
							 new Point(rcRowBounds.Left, rcRowBounds.Bottom + 1),
							 SystemColors.ControlLightLight, ControlPaint.Light(SystemColors.ControlDark));
						bDispose = true;
					}
					else
					{
						brushRow = SystemBrushes.Control;
					}

					g.FillRectangle(brushRow, rcRowBounds);
					g.DrawRectangle(SystemPens.ControlText, rcRowBounds);
				}
				finally
				{
					if (bDispose && brushRow != null)
					{
						brushRow.Dispose();
					}
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Always returns true, even for empty bounds, so callers treat the background as drawn. A
		/// row colour of Color.Empty means no fill.
		/// </summary>
		protected virtual bool OnDrawRow(Graphics g, ListRowInternal it, Rectangle rcRowBounds)
		{
			if (rcRowBounds.Width > 0 && rcRowBounds.Height > 0)
			{
				Color colorRow = this.GetBackColor(it);

				if (colorRow != Color.Empty)
				{
					using (SolidBrush br = new SolidBrush(colorRow))
					{
						g.FillRectangle(br, rcRowBounds);
					}
				}

				if (!it.Selected && this.RowDrawingStyle == RowDrawingStyles.LINE)
				{
					g.DrawLine(SystemPens.ControlLight, rcRowBounds.Left, rcRowBounds.Bottom, rcRowBounds.Right, rcRowBounds.Bottom);
				}
			}

			return true;
		}

		/// <summary>
		/// Text is inset 2 pixels on each side and moved right by 1. The field background is inset
		/// 1 pixel, so the row line and column line stay visible.
		/// </summary>
		protected void OnDrawField(Graphics g, ListFieldInternal sub, HorizontalAlignment Align, bool bRowDrawn)
		{
			Rectangle rcText = sub.Bounds;
			rcText.Inflate(-2, 0);
			rcText.Offset(1, 0);

			if (!bRowDrawn)
			{
				OnDrawRow(g, (ListRowInternal)sub.ParentRow, sub.Bounds);
			}

			Rectangle rcBackground = sub.Bounds;
			rcBackground.Inflate(-1, -1);

			Color clrBackg = this.GetBackColor(sub);

			if (clrBackg != Color.Empty)
			{
				using (SolidBrush brBackcolor = new SolidBrush(clrBackg))
				{
					g.FillRectangle(brBackcolor, rcBackground);
				}
			}

			if (sub.ImageKey != null && sub.ImageKey != "")
			{
				Image img = this.ImageList.Images[sub.ImageKey];

				if (img != null)
				{
					// An image with blank text is centred in the field, otherwise it sits at the
					// left. A shorter image is centred vertically, and the text starts at the
					// image's right edge.
					int iImageSpacing = sub.Text.Trim() == "" ? ((sub.Bounds.Width - img.Width) / 2) + sub.Bounds.X : sub.Bounds.X;
					Rectangle rcImage = sub.Bounds;
					if (img.Width < rcImage.Width)
					{
						rcImage.Width = img.Width;
						rcImage.X = iImageSpacing;
					}
					if (img.Height < rcImage.Height)
					{
						rcImage.Y += (rcImage.Height - img.Height) / 2;
						rcImage.Height = img.Height;
					}
					rcText.Width -= (rcImage.Right - rcText.X);
					rcText.X = rcImage.Right;
					g.DrawImage(img, rcImage);
				}
			}

			TextFormatFlags flags = TextFormatFlags.EndEllipsis |
						TextFormatFlags.NoPrefix |
						TextFormatFlags.SingleLine |
						TextFormatFlags.VerticalCenter |
						TextFormatFlags.PreserveGraphicsClipping;

			switch (Align)
			{
				case HorizontalAlignment.Left:
					flags |= TextFormatFlags.Default;
					break;
				case HorizontalAlignment.Right:
					flags |= TextFormatFlags.Right;
					break;
				case HorizontalAlignment.Center:
					flags |= TextFormatFlags.HorizontalCenter;
					break;
			}

			// The field's Font getter already falls back to the list's font.
			Font itemFont = sub.Font ?? Font;

			Color clrForeColor = this.GetForeColor(sub);

			TextRenderer.DrawText(g, sub.DrawText, itemFont, rcText, clrForeColor, flags);

			Point pt1 = new Point(sub.Bounds.Right, rcText.Top);
			Point pt2 = new Point(sub.Bounds.Right, rcText.Bottom);
			// The separator at the field's right edge is drawn only with column lines turned on.
			if (this.ColumnDrawingStyle == ColumnDrawingStyles.LINE)
			{
				g.DrawLine(SystemPens.ControlLight, pt1, pt2);
			}
		}

		/// <summary>
		/// Chooses the row colour in this order: the selected highlight (greyed when not focused);
		/// BAR shading; the hot row colour; BackColor for active rows; and grey for inactive rows.
		/// Hot tracking takes effect only outside BAR style.
		/// </summary>
		internal protected Color GetBackColor(ListRowInternal row)
		{
			Color colWanted;

			if (row.Selected)
			{
				// Selected and Not Focused
				colWanted = GetBackColorSelected(row.Active);
				if (!this.Focused)
				{
					colWanted = Tools.Grayscale(colWanted);
				}
			}
			else
			{
				if (this.RowDrawingStyle == RowDrawingStyles.BAR)
				{
					colWanted = GetBarBackColor(row);
				}
				else
				{
					// RowDrawingStyles.LINE
					if (this.EnableHotRowTracking && this._iHotRowIndex == row.Index)
					{
						// Using Hot Tracking
						colWanted = BACK_COLOR_HOT_ROW;
					}
					else
					{
						// Standard Colors!
						if (row.Active)
						{
							colWanted = this.BackColor;
						}
						else
						{
							colWanted = BACK_COLOR_INACTIVE;
						}
					}
				}
			}

			return colWanted;
		}

		/// <summary>
		/// Selected fields use the row highlight. Otherwise an active row's field uses its own
		/// BackColor, where Empty means no fill, and an inactive row uses grey.
		/// </summary>
		internal protected Color GetBackColor(ListFieldInternal field)
		{
			Color colWanted;

			if (field.ParentRow.Selected)
			{
				// Selected and Not Focused
				colWanted = GetBackColorSelected(field.ParentRow.Active);
				if (!this.Focused)
				{
					colWanted = Tools.Grayscale(colWanted);
				}
			}
			else
			{
				if (field.ParentRow.Active)
				{
					colWanted = field.BackColor;
				}
				else
				{
					colWanted = BACK_COLOR_INACTIVE;
				}
			}

			return colWanted;
		}

		/// <summary>
		/// Selection colours win, then a field's own ForeColor on an active row, then the default
		/// for the row's active state.
		/// </summary>
		internal protected Color GetForeColor(ListFieldInternal field)
		{
			if (field.ParentRow.Selected)
			{
				return GetForeColorSelected(field.ParentRow.Active);
			}
			else if (field.ParentRow.Active && field.ForeColor != Color.Empty)
			{
				return field.ForeColor;
			}
			return GetForeColor(field.ParentRow.Active);
		}

		private Color GetBarBackColor(ListRowInternal row)
		{
			if (!row.Active)
			{
				return BACK_COLOR_INACTIVE;
			}
			else
			{
				// Row is Active
				if (row.Index % 2 == 0)
				{
					// Even indexes, including row 0, get the alternate colour.
					return BACK_COLOR_ALTERNATE_ROW;
				}
				return this.BackColor;
			}
		}

		private Color GetForeColorSelected(bool active)
		{
			if (!active)
			{
				return FORE_COLOR_INACTIVE_SELECTED;
			}
			else
			{
				return FORE_COLOR_ACTIVE_SELECTED;
			}
		}

		private Color GetForeColor(bool active)
		{
			if (!active)
			{
				return FORE_COLOR_INACTIVE;
			}
			else
			{
				return FORE_COLOR_ACTIVE;
			}
		}

		private Color GetBackColorSelected(bool active)
		{
			if (!active)
			{
				return BACK_COLOR_INACTIVE_SELECTED;
			}
			else
			{
				return BACK_COLOR_ACTIVE_SELECTED;
			}
		}

		/// <summary>
		/// Colour table shared by the painting methods; it is built once when the type is first
		/// used.
		/// </summary>
		internal static readonly Color FORE_COLOR_ACTIVE = SystemColors.WindowText;
		internal static readonly Color BACK_COLOR_ACTIVE = SystemColors.Window;
		internal static readonly Color FORE_COLOR_INACTIVE = Color.LightSlateGray;
		internal static readonly Color BACK_COLOR_INACTIVE = Color.LightGray;
		internal static readonly Color FORE_COLOR_ACTIVE_SELECTED = SystemColors.HighlightText;
		internal static readonly Color BACK_COLOR_ACTIVE_SELECTED = SystemColors.Highlight;
		internal static readonly Color FORE_COLOR_INACTIVE_SELECTED = Color.LightGray;
		internal static readonly Color BACK_COLOR_INACTIVE_SELECTED = Color.SlateGray;
		internal static readonly Color BACK_COLOR_ALTERNATE_ROW = ControlPaint.Light(SystemColors.ControlLight);
		internal static readonly Color BACK_COLOR_HOT_ROW = Tools.ColorShade(BACK_COLOR_ACTIVE_SELECTED, 150);

		/// <summary>
		/// A change recomputes the scrollbars and layout; the cache itself is not cleared here.
		/// </summary>
		public virtual int VirtualListSize
		{
			get => this._iVirtualListSize;
			set
			{
				if (this._iVirtualListSize != value)
				{
					this._iVirtualListSize = value;
					this.PrepareScrollbars(true);
				}
			}
		}

		#region Event Triggers

		public event ItemDragEventHandler RowDrag;
		public event ColumnClickEventHandler ColumnClick;
		public event CacheVirtualRowsEventHandler CacheVirtualRows;
		public event RowCheckEventHandler RowCheck;
		public event RowCheckedEventHandler RowChecked;
		public event EventHandler SelectedIndexChanged;

		#endregion Event Triggers

		/// <summary>
		/// y 3 lies inside the header line, since DisplayRectangle starts at y 2, so this finds the
		/// column under x in the header.
		/// </summary>
		public int GetColumnIndexAt(int x)
		{
			return GetColumnIndexAt(x, 3);
		}

		/// <summary>
		/// Returns the data position of the column whose last painted header bounds contain (x-1,
		/// y), or -1. The check column is not in Columns, so it returns -1 there.
		/// </summary>
		public int GetColumnIndexAt(int x, int y)
		{
			foreach (ListColumnInternal dim in Columns)
			{
				if (dim.Bounds.Contains(x - 1, y))
				{
					return dim.Index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns a virtual row index, RowIndex_Columns or RowIndex_Error.
		/// </summary>
		public int GetRowIndexAt(int y)
		{
			int iRow = 0;
			int iOffset = 0;
			// Rows are drawn 4 px below the line grid (see OnPaint), so y is moved up by as much.
			this.GetRowIndexAndOffsetAt(y - 4, ref iRow, ref iOffset);

			return iRow;
		}

		public ListRow GetRowAt(int y)
		{
			int iRow = this.GetRowIndexAt(y);
			// Only rows inside the cached range are returned, so this never scrolls.
			if (iRow >= _iVisibleStartIndex && iRow <= _iVisibleEndIndex)
			{
				return GetRowForIndex(iRow);
			}
			return null;
		}

		/// <summary>
		/// Drops the cache, clears extension caches, quietly clears the selection and checks,
		/// resets the list size and geometry, and repaints. Columns are kept.
		/// </summary>
		public virtual void Clear()
		{
			ClearCachedRows(true);
			ClearExtensions();
			ClearSelectedAndChecked(false);
			InitializeValues();
			PrepareScrollbars(true);
			Invalidate();
		}

		/// <summary>
		/// Only extensions of the ListDialogExtensions.IListExtension type have a cache to clear.
		/// </summary>
		private void ClearExtensions()
		{
			foreach (var extension in Extensions.Where(x => x.Active))
			{
				(extension as DG.Controls.ListDialogExtensions.IListExtension)?.ClearCache();
			}
		}

		/// <summary>
		/// Recomputes the geometry and syncs the cache before the base's synchronous repaint.
		/// </summary>
		public override void Refresh()
		{
			PrepareScrollbars(true);
			int iOffsetDummy = 0;
			SyncCacheToView(ref iOffsetDummy);
			base.Refresh();
		}

		[DefaultValue(false)]
		public bool EnableSorting
		{
			get { return _bSortingEnabled; }
			set { _bSortingEnabled = value; }
		}

		[DefaultValue(false)]
		public bool EnableHotRowTracking
		{
			get => this._bEnableHotRowTracking;
			set => this._bEnableHotRowTracking = value;
		}

		public bool MultiSelect
		{
			get { return _bMultiSelect; }
			set { _bMultiSelect = value; }
		}

		/// <summary>
		/// Searches a list sorted in the direction given by Sorting. The window starts at the cache
		/// and moves up or down, roughly halving the distance to the search limit each round, until
		/// it brackets the target or reaches an end of the list. It then scans that window
		/// linearly.
		/// </summary>
		public virtual ListRow FindRow(FindCriteriaOrdered matches, bool bClosestMatch)
		{
			if (CachedRows != null)
			{
				List<ListRow> lst = CachedRows;
				// One page of rows; the window jumps are counted in pages.
				int iSpan = _iDrawableHeight / _iLineHeight;
				int iTopSearchLimit = 0;
				int iBottomSearchLimit = _iVirtualListSize;
				bool bUseBottom;
				bool bUseTop;
				do
				{
					int iCompareTop = matches(lst[0]);
					int iCompareBottom = matches(lst[lst.Count - 1]);
					bool bAsc = (Sorting == enmSortDirection.Ascending);
					// A negative comparison at the bottom of an ascending window means the target
					// lies further down; a positive one at the top means it lies further up.
					// Descending order reverses both.
					bUseBottom = (bAsc ? iCompareBottom < 0 : iCompareBottom > 0);
					bUseTop = (bAsc ? iCompareTop > 0 : iCompareTop < 0);

					// Stops moving when the window is at the end the target points to, the top row
					// matches, or the target falls inside the window.
					if ((bUseTop && lst[0].Index == 0) || (bUseBottom && lst[lst.Count - 1].Index == _iVirtualListSize - 1) || iCompareTop == 0 || !bUseTop && !bUseBottom)
					{
						ListRow rc = null;
						if (lst.Count > 0)
						{
							// Scans in list order and returns an exact match. Otherwise it stops
							// at the first row that is not before the target.
							int iStep = bAsc ? +1 : -1;
							int iStartIndex = bAsc ? 0 : lst.Count - 1;
							int iEndIndex = bAsc ? lst.Count : -1;

							int iIndex = iStartIndex;
							int iCompareResult = 0;

							do
							{
								rc = lst[iIndex];
								iIndex += iStep;
								iCompareResult = matches(rc);
								if (iCompareResult == 0) { return rc; }
							} while ((iCompareResult < 0) && (iIndex != iEndIndex));
						}

						// With bClosestMatch the last row inspected is returned instead of null.
						if (!bClosestMatch) { return null; }
						return rc;
					}
					else if (bUseTop)
					{
						iBottomSearchLimit = lst[0].Index;
						// Moving up halves the pages between the window and the top limit. With
						// span 12, cache starting at 600 and limit 0: 50 pages, so the new start
						// is 600 - 25*12 - 1 = 299.
						int iBufferRows = (lst[0].Index - iTopSearchLimit) / iSpan;
						int iStartIndex = 0;
						if (iBufferRows > 1)
						{
							iStartIndex = Math.Max(0, lst[0].Index - ((iBufferRows / 2) * iSpan) - 1);
						}
						int iEndIndex = Math.Min(iStartIndex + iSpan, _iVirtualListSize - 1);
						lst = this.GetRowsFromCache(new DGCacheVirtualRowsEventArgs(iStartIndex, iEndIndex));

					}
					else if (bUseBottom)
					{
						iTopSearchLimit = lst[lst.Count - 1].Index;
						int iBufferRows = (iBottomSearchLimit - lst[lst.Count - 1].Index) / iSpan;
						int iStartIndex = lst[0].Index + iSpan; // effectively only use the bottom cacheing expansion * 2
						if (iBufferRows > 1)
						{
							// Moving down jumps half the pages toward the bottom limit. With 1000
							// rows, span 12 and cache 0..12: (1000-12)/12 = 82 pages, so the new
							// start is 0 + 41*12 = 492. With one page or less it just moves one
							// page.
							iStartIndex = lst[0].Index + ((iBufferRows / 2) * iSpan);
						}
						int iEndIndex = Math.Min(iStartIndex + iSpan, _iVirtualListSize - 1);
						lst = this.GetRowsFromCache(new DGCacheVirtualRowsEventArgs(iStartIndex, iEndIndex));
					}
				} while (bUseTop || bUseBottom);
			}

			return null;
		}

		/// <summary>
		/// Search with no page limit.
		/// </summary>
		public virtual ListRow FindRow(FindCriteriaUnOrdered matches)
		{
			return FindRow(matches, -1);
		}

		/// <summary>
		/// Checks the cache first, then fetches pages after the last cached row and wraps to row 0
		/// at the end. With 100 rows and span 12, iIterations is 9 and the loop fetches 10 pages of
		/// 13 rows, so the whole list is covered. A positive iMaxLoopsToAttempt stops the search
		/// after that many pages.
		/// </summary>
		public virtual ListRow FindRow(FindCriteriaUnOrdered matches, int iMaxLoopsToAttempt)
		{
			int iLastLookedAtIndex = -1;

			if (CachedRows != null)
			{
				for (int i = 0; i < CachedRows.Count; i++)
				{
					ListRow row = CachedRows[i];

					if (matches(row))
					{
						return row;
					}
					iLastLookedAtIndex = row.Index;
				}
			}

			int iStartIndex = 0;
			int iIterations = 0;

			if (iLastLookedAtIndex > -1) { iStartIndex = iLastLookedAtIndex + 1; }

			int iDrawSpan = _iDrawableHeight / _iLineHeight;

			if (iDrawSpan > 0)
			{
				iIterations = _iVirtualListSize / iDrawSpan;
			}

			iIterations++;

			for (int t = 0; t <= iIterations; t++)
			{
				int iFinishIndex = iStartIndex + iDrawSpan;

				// Clamps the page end to the last row.
				if (iFinishIndex >= this.VirtualListSize)
				{
					iFinishIndex -= iFinishIndex - (this.VirtualListSize - 1);
				}

				var rows = GetRowsFromCache(new DGCacheVirtualRowsEventArgs(iStartIndex, iFinishIndex));

				// After the end of the list the scan starts again at row 0.
				if (iFinishIndex >= this.VirtualListSize - 1) { iStartIndex = 0; }
				else { iStartIndex = iFinishIndex + 1; }

				if (rows != null)
				{
					foreach (ListRow row in rows)
					{
						if (matches(row))
						{
							return row;
						}
					}
				}

				// Stops early once the page limit is reached.
				if (iMaxLoopsToAttempt > 0 && iMaxLoopsToAttempt <= t + 1)
				{
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true for the row being sought.
		/// </summary>
		public delegate bool FindCriteriaUnOrdered(ListRow it);

		/// <summary>
		/// Returns 0 for a match and a negative number when the row comes before the target in
		/// ascending order.
		/// </summary>
		public delegate int FindCriteriaOrdered(ListRow it);

		public bool CheckBoxes
		{
			get => this._bCheckBoxes;
			set => this._bCheckBoxes = value;
		}

		/// <summary>
		/// May scroll the view to the row. iFieldIndex is a data position, not a display position.
		/// </summary>
		public string GetFieldText(int Index, int iFieldIndex)
		{
			ListRow lvi = GetRowForIndex(Index);
			if (lvi != null)
			{
				return lvi.Fields[iFieldIndex].Text;
			}
			return null;
		}

		public int GetRowID(int Index)
		{
			ListRow lvi = GetRowForIndex(Index);
			if (lvi != null)
			{
				// Tag must hold a boxed int; any other value or null makes the cast throw.
				return (int)lvi.Tag;
			}
			return -1;
		}

		public enmSortDirection Sorting
		{
			get { return _SortDirection; }
			set
			{
				// The direction is stored even when sorting is disabled or no column is sorted,
				// overriding what Sort chose.
				this.Sort(_iSortColumn, value);
				_SortDirection = value;
			}
		}

		public int SortKey
		{
			get { return _iSortColumn; }
			set
			{
				if (_iSortColumn != value)
				{
					// Sorts only for a valid column, then stores value in every case, overriding
					// what Sort left there, including -1.
					if (value > -1 && this.Columns.Count > value)
					{
						this.Sort(value);
					}
					_iSortColumn = value;
				}
			}
		}

		[BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HideSelection
		{
			get;
			set;
		}

		[BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool FullRowSelect
		{
			get;
			set;
		}

		[BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public View View
		{
			get;
			set;
		}

		[BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool UseCompatibleStateImageBehavior
		{
			get;
			set;
		}

		/// <summary>
		/// Set only from inside this assembly's derived code; null when the list is not hosted by a
		/// list dialog.
		/// </summary>
		internal CoListDialog ListDialog { get; private protected set; }

		/// <summary>
		/// Falls back to an empty list, so the extension loops work without a dialog.
		/// </summary>
		public IEnumerable<IListDialogExtension> Extensions =>
			this.ListDialog?.Extensions ?? new List<IListDialogExtension>();

		/// <summary>
		/// Read-only to callers. The internal Add and Remove also set the row's flag through
		/// SetSelectedDontAlterCollection, so the row's Selected setter is not re-entered.
		/// </summary>
		public class SelectedListRowCollection : ReadOnlyCollection<ListRow>
		{
			private readonly List<ListRow> _lstSelected;
			private readonly CustomVList _oParentList;
			public SelectedListRowCollection(CustomVList oParentList)
				: base(new List<ListRow>())
			{
				// Items is the list handed to the base constructor, so changing it changes what
				// the collection shows.
				_lstSelected = (List<ListRow>)Items;
				_oParentList = oParentList;
			}

			internal void Remove(ListRow it)
			{
				((ListRowInternal)it).SetSelectedDontAlterCollection(false);
				_lstSelected.Remove(it);
			}

			internal void Add(ListRow it)
			{
				((ListRowInternal)it).SetSelectedDontAlterCollection(true);
				_lstSelected.Add(it);
			}
			/// <summary>
			/// Snapshots the rows, empties the list, then clears each row's flag. No
			/// SelectedIndexChanged is raised; only a repaint, and none under ProtectedStateChange.
			/// </summary>
			public void Clear()
			{
				if (this.Count > 0)
				{
					ListRow[] rows = _lstSelected.ToArray();
					_lstSelected.Clear();
					for (int i = rows.Length - 1; i >= 0; i--)
					{
						((ListRowInternal)rows[i]).SetSelectedDontAlterCollection(false);
					}
					if (!_oParentList.ProtectedStateChange)
					{
						_oParentList.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Same design for checked rows. Clear raises neither RowCheck nor RowChecked.
		/// </summary>
		public class CheckedListRowCollection : ReadOnlyCollection<ListRow>
		{
			private readonly List<ListRow> _lstChecked;
			private readonly CustomVList _oParentList;
			public CheckedListRowCollection(CustomVList oParentList)
				: base(new List<ListRow>())
			{
				_lstChecked = (List<ListRow>)Items;
				_oParentList = oParentList;
			}

			internal void Remove(ListRow it)
			{
				((ListRowInternal)it).SetCheckedDontAlterCollection(false);
				_lstChecked.Remove(it);
			}

			internal void Add(ListRow it)
			{
				((ListRowInternal)it).SetCheckedDontAlterCollection(true);
				_lstChecked.Add(it);
			}
			public void Clear()
			{
				if (this.Count > 0)
				{
					ListRow[] rows = _lstChecked.ToArray();
					_lstChecked.Clear();
					for (int i = rows.Length - 1; i >= 0; i--)
					{
						((ListRowInternal)rows[i]).SetCheckedDontAlterCollection(false);
					}
					if (!_oParentList.ProtectedStateChange)
					{
						_oParentList.Invalidate();
					}
				}
			}
		}
	}
}
