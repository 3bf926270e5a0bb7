/*
 * Tests DBCustomVList, which after SetListInfo and Refresh holds either the fruits rows or a
 * longer list of items as a virtual list. Its order comes from the query's ORDER BY, so a header
 * click queries again rather than sorting in memory. Fields are read formatted through
 * GetFieldText, which uses the list's currency for money columns, or raw through
 * VirtualListRowCollection. The tests trace the built SQL, the ORDER BY chain that header clicks
 * build, and procedure lists that take sort and filter as parameters. They also cover selection by
 * id, mouse and connection events, and extensions that filter the fetched rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DG.Controls.CustomLists;
using DG.DB;
using DG.DB.Utils.ControlBL;
using eci.stg.common.currency;
using eci.stg.common.currency.models;
using eci.stg.ui.currency.models;
using Xunit;

namespace DG.Controls.Tests
{
    public class DBVirtualListTests
    {
        private static DBCustomVList MakeList(CoListDialog dialog)
        {
            var list = new DBCustomVList();
            list.SetListInfo(dialog);
            return list;
        }

        /// <summary>
        /// Text of the row shown at display position 0, which follows the current ORDER BY.
        /// </summary>
        private static string FirstName(DBCustomVList list)
        {
            return list.GetRowAt(Hosts.RowPoint(list, 0).Y).Fields[0].Text;
        }

        /// <summary>
        /// Clicks at y 8. Across these tests, x 50, 130, 230 and 300 land on Name, Code, Created
        /// and Amount, as the ORDER BY and sort texts show.
        /// </summary>
        private static void ClickHeader(DBCustomVList list, int x)
        {
            Ui.Click(list, x, 8);
        }

        [Fact]
        public void QueryListShowsRowsWithEvents()
        {
            var lstEvents = new List<string>();
            var list = MakeList(Db.Dialog("fruits"));
            list.QueryStart += (s, e) => lstEvents.Add("start");
            list.QueryDetails += (s, e) => lstEvents.Add("details " + e.lCount);
            list.QueryComplete += (s, e) => lstEvents.Add("complete");
            // This currency is what formats the Amount column in GetFieldText below.
            list.ActiveCurrency = new Currency("EUR", "€");
            using (new Ui(list))
            {
                Assert.Equal(new[] { "Name", "Code", "Created", "Amount" }, list.Columns.Select(c => c.Text));
                Assert.Equal("Name,0,Code,0,Created,0,Amount,1", list.ColumnString);
                // Five select fields for four columns: the id comes first in the select and has no
                // column of its own.
                Assert.Equal(5, list.ListQueryObject.selectPart.selectFields.Count);
                Assert.Equal("SELECT id, name, code, created, amount AS Amount", list.SQLSelect);
                Assert.Equal("FROM fruits", list.SQLFrom);
                Assert.StartsWith("SELECT id, name, code, created, amount AS Amount FROM fruits ", list.GetListQuery());

                lstEvents.Clear();
                list.Refresh();
                // The earlier events were cleared, so this is the full sequence in order.
                Assert.Equal(new[] { "start", "details 3", "complete" }, lstEvents);
                Assert.Equal(3, list.VirtualListSize);
                // The query orders the rows by name, unlike DBCustomList's read order of pear,
                // apple, fig.
                Assert.Equal(new[] { "apple", "fig", "pear" }, Enumerable.Range(0, 3).Select(i => list.GetFieldText(i, 0)));
                Assert.Equal("", list.GetFieldText(0, 1));
                // GetFieldText formats pear's amount as a currency string with ActiveCurrency's
                // FormatProvider; the expected text is 1234.5 in the C format with that provider.
                Assert.Equal((1234.5m).ToString("C", list.ActiveCurrency.FormatProvider), list.GetFieldText(2, 3));
                Assert.Contains("€", list.GetFieldText(2, 3));
                Assert.Equal(new[] { 2 }, list.SelectedRows.Select(r => (int)r.Tag));
                Assert.Equal("apple", FirstName(list));
                // VirtualListRowCollection reads a row without display formatting: pear's amount
                // is the plain 1234.50, and its Tag holds id 1.
                ListRow row = new DBCustomVList.VirtualListRowCollection(list)[2];
                Assert.Equal(1, row.Tag);
                Assert.Equal(new[] { "pear", "B", "1234.50" }, new[] { row.Fields[0].Text, row.Fields[1].Text, row.Fields[3].Text });
            }
        }

        [Fact]
        public void CursorTypeFromPropertyOrConfiguringShowsRows()
        {
            var dialog = Db.Dialog("fruits");
            var list = new DBCustomVList();
            // The Configuring handler's setting is already in effect right after SetListInfo, and
            // setting DataCursorType afterwards overrides it.
            list.Configuring += (s, e) => e.Settings["ListCursorType"] = ScrollableDataTypes.OffsetCursor;
            list.SetListInfo(dialog);
            Assert.Equal(ScrollableDataTypes.OffsetCursor, list.DataCursorType);
            list.DataCursorType = ScrollableDataTypes.DBCursor;
            using (new Ui(list))
            {
                list.Refresh();
                Assert.Equal("pear", list.GetFieldText(2, 0));
            }
        }

        [Fact]
        public void MoneyColumnsFollowTheBoundCurrency()
        {
            var list = MakeList(Db.Dialog("fruits"));
            list.CurrencyType = CurrencyType.Transaction;
            using (new Ui(list))
            {
                // The binder's change reaches this list because its CurrencyType is Transaction.
                // The trim lets a leading minus or parenthesis from a negative format come before
                // the symbol check.
                CurrencyChangedEventBinder.OnCurrencyChanged(CurrencyType.Transaction, new Currency("CHF", "SFr"));
                list.Refresh();
                Assert.StartsWith("SFr", list.GetFieldText(2, 3).TrimStart('-', '('));
            }
        }

        [Fact]
        public void WhereFilterWithAndWithoutExtendedFrom()
        {
            var dialog = Db.Dialog();
            // The second filter names tags.tag, which only this JOIN supplies, and passes true as
            // its second argument. The first filter uses only the list's own columns and passes
            // false.
            dialog.SQLFromEx = "JOIN tags ON tags.item_id = items.id";
            var list = MakeList(dialog);
            using (new Ui(list))
            {
                list.SetQueryWhere("WHERE code = 'B' AND id < 100", false);
                list.Refresh();
                Assert.Equal(14, list.VirtualListSize);
                list.SetQueryWhere("WHERE tags.tag = 'five' AND id <= 100", true);
                list.Refresh();
                Assert.Equal(20, list.VirtualListSize);
                Assert.Equal("Item 0005", list.GetFieldText(0, 0));
                Assert.Equal("JOIN tags ON tags.item_id = items.id", list.SQLFromEx);
            }

            using (var proc = MakeList(Db.ProcDialog()))
            {
                // As with DBCustomList, a procedure list rejects SetQueryWhere with
                // ApplicationException.
                Assert.Throws<ApplicationException>(() => proc.SetQueryWhere("WHERE id = 1", false));
            }
        }

        [Fact]
        public void HeaderClickQueriesAgainOrderedByNewPreviousAndFirstColumn()
        {
            var list = MakeList(Db.Dialog("fruits"));
            using (new Ui(list))
            {
                list.Refresh();
                // The default order is the first column, name, ascending.
                Assert.EndsWith("ORDER BY (name) ASC", list.GetListQuery().TrimEnd());
                ClickHeader(list, 230);
                // A click on a new column puts it first and keeps the previous one after it:
                // Created, then Name.
                Assert.EndsWith("ORDER BY (created) ASC, (name) ASC", list.GetListQuery().TrimEnd());
                Assert.Equal("apple", FirstName(list));
                ClickHeader(list, 130);
                // Clicking Code puts it first, keeps Created as the previous column and appends
                // the first column, name, as the last tie-break.
                Assert.EndsWith("ORDER BY (code) ASC, (created) ASC , (name) ASC", list.GetListQuery().TrimEnd());
                Assert.Equal(new[] { "apple", "fig", "pear" }, Enumerable.Range(0, 3).Select(i => list.GetFieldText(i, 0)));
                ClickHeader(list, 130);
                // A second Code click flips Code to DESC, and the appended name follows that
                // direction while Created stays ASC. Codes B, A and empty then put pear first.
                Assert.EndsWith("ORDER BY (code) DESC, (created) ASC , (name) DESC", list.GetListQuery().TrimEnd());
                Assert.Equal("pear", FirstName(list));
                ClickHeader(list, 50);
                // Clicking Name, the first column, gives Name and then the previous Code, with no
                // repeat of name at the end.
                Assert.EndsWith("ORDER BY (name) ASC, (code) DESC", list.GetListQuery().TrimEnd());
                Assert.Equal("apple", FirstName(list));
            }
        }

        [Fact]
        public void ProcedureListExecutesWithSortAndWhere()
        {
            var list = MakeList(Db.ProcDialog());
            using (new Ui(list))
            {
                list.Refresh();
                // A procedure list passes its order as the @SortEx text, here '2 ASC' for the
                // second select column, name.
                Assert.Equal("EXEC list_items 0, '2 ASC', NULL", list.GetListQuery());
                Assert.Equal(new[] { "apple", "fig", "pear" }, Enumerable.Range(0, 3).Select(i => list.GetFieldText(i, 0)));
                ClickHeader(list, 300);
                // After the Amount click the text is amount, the fifth select column, followed by
                // name. Amounts already order apple, fig, pear.
                Assert.Equal("EXEC list_items 0, '5 ASC, 2 ASC ', NULL", list.GetListQuery());
                Assert.Equal(new[] { "apple", "fig", "pear" }, Enumerable.Range(0, 3).Select(i => list.GetFieldText(i, 0)));
                // The filter goes in through @WHERE and a refresh, and apple, with its NULL code,
                // drops out.
                list.ProcParams.addString("@WHERE", "code IS NOT NULL");
                list.Refresh();
                Assert.Equal(new[] { "fig", "pear" }, Enumerable.Range(0, 2).Select(i => list.GetFieldText(i, 0)));
                // id 1 is pear, at index 1 once apple is gone; the row collection gives its raw
                // amount.
                list.SelectRowByID(1);
                Assert.Equal(1, list.GetSelectedID());
                Assert.Equal("1234.50", new DBCustomVList.VirtualListRowCollection(list)[1].Fields[3].Text);
            }
        }

        [Fact]
        public void SelectByIdOnShortListAndAcrossRefreshes()
        {
            var list = MakeList(Db.Dialog("fruits"));
            // With MultiSelect on, SelectRowByID(1) below adds to the row chosen by Refresh(3),
            // giving two rows selected in the order 3,1.
            list.MultiSelect = true;
            using (new Ui(list))
            {
                list.Refresh(3);
                Assert.Equal(3, list.GetSelectedID());
                // In name order fig is at index 1 here, not 2 as in DBCustomList's read order.
                Assert.Equal(1, list.GetSelectedItemIndex());
                Assert.Equal("A", list.GetSelectedColumnText(1));
                list.SelectRowByID(1);
                Assert.Equal(2, list.GetSelectionCount());
                Assert.Equal("3,1", list.GetSelectedItems());

                list.MultiSelect = false;
                // Row 2 is pear, id 1. The selection follows that id across the new query run by
                // the Code click and across a plain refresh.
                Hosts.ClickRow(list, 2);
                ClickHeader(list, 130);
                Assert.Equal(1, list.GetSelectedID());
                list.Refresh();
                Assert.Equal(1, list.GetSelectedID());

                // An ID that is not in the list selects nothing.
                list.SelectRowByID(99);
                Assert.Equal(0, list.GetSelectionCount());
                Assert.Equal("", list.GetSelectedItems());
                Assert.Equal(-1, list.GetSelectedItemIndex());
            }
        }

        /// <summary>
        /// Each case optionally sorts the longer list first: x 130 sorts by Code, a second click
        /// makes it DESC, and x 230 sorts by Created after one Code click. It then selects an id
        /// and expects that id selected and at one of the first 20 display positions.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 1777)]
        [InlineData(0, 1, 12)]
        [InlineData(130, 1, 1777)]
        [InlineData(130, 1, 1790)]
        [InlineData(130, 2, 1790)]
        [InlineData(130, 2, 1777)]
        [InlineData(230, 1, 1234)]
        public void SelectByIdOnLongListCountsRowsBeforeIt(int iHeaderX, int iClicks, int iID)
        {
            var list = MakeList(Db.Dialog());
            using (new Ui(list))
            {
                list.Refresh();
                if (iHeaderX == 230) ClickHeader(list, 130);
                for (int i = 0; i < iClicks && iHeaderX > 0; i++) ClickHeader(list, iHeaderX);
                list.SelectRowByID(iID);
                Assert.Equal(iID, list.GetSelectedID());
                Ui.Pump();
                // Positions without a row give null from GetRowAt and are skipped.
                Assert.Contains(iID, Enumerable.Range(0, 20).Select(i => list.GetRowAt(Hosts.RowPoint(list, i).Y)).Where(r => r != null).Select(r => (int)r.Tag));

                // An id the list does not contain leaves GetSelectedID at 0.
                list.SelectRowByID(5000);
                Assert.Equal(0, list.GetSelectedID());
            }
        }

        [Fact]
        public void ClickEventsConnectionSuspendResumeAndFormClose()
        {
            var lstEvents = new List<string>();
            var list = MakeList(Db.Dialog("fruits"));
            list.ItemClick += (s, e) => lstEvents.Add("click");
            list.ItemDoubleClick += (s, e) => lstEvents.Add("double");
            list.RtButtonClick += (s, e) => lstEvents.Add("right");
            list.QueryComplete += (s, e) => lstEvents.Add("complete");
            // Not a using block: the form is closed below, and the list is checked as disposed
            // before ui itself is disposed.
            var ui = new Ui(list);
            list.Refresh();
            lstEvents.Clear();
            Hosts.ClickRow(list, 1);
            Point pt = list.PointToScreen(Hosts.RowPoint(list, 2));
            // Moves the pointer to row 2 and presses button 3, the right button. This raises
            // RtButtonClick but no ItemClick, giving click and then right.
            Ui.XDo($"mousemove {pt.X} {pt.Y} click 3");
            Assert.Equal(new[] { "click", "right" }, lstEvents);
            lstEvents.Clear();
            Hosts.ClickRow(list, 1, iClicks: 2);
            Assert.Contains("double", lstEvents);

            // Clearing between Suspend and Resume shows that Resume itself raises QueryComplete,
            // with the rows in place afterwards.
            Connection.Suspend();
            lstEvents.Clear();
            Connection.Resume();
            Assert.Contains("complete", lstEvents);
            Assert.Equal("pear", list.GetFieldText(2, 0));

            // Closing the form is expected to dispose the list it hosts.
            ui.Form.Close();
            Ui.Pump();
            Assert.True(list.IsDisposed);
            ui.Dispose();
        }

        [Fact]
        public void ActiveExtensionsFilterRowsInOrderAndClearDropsTheirCache()
        {
            var dialog = Db.Dialog("fruits");
            // Extensions run in list order on the fetched rows. dropApple leaves fig and pear, the
            // inactive one is skipped (it would empty the list), and firstOnly keeps fig alone, so
            // display position 1 has no row.
            var dropApple = new Extension(rows => rows.Where(r => r.Fields[0].Text != "apple").ToList());
            var firstOnly = new ObsoleteExtension(rows => rows.Take(1).ToList());
            var inactive = new Extension(rows => new List<ListRow>()) { Active = false };
            dialog.Extensions.AddRange(new IListDialogExtension[] { dropApple, inactive, firstOnly });
            var list = MakeList(dialog);
            using (new Ui(list))
            {
                list.Refresh();
                Assert.Equal("fig", FirstName(list));
                Assert.Null(list.GetRowAt(Hosts.RowPoint(list, 1).Y));
                Assert.NotEqual(Color.White.ToArgb(), Ui.Snap(list).GetPixel(200, 6).ToArgb());
                ClickHeader(list, 130);
                // Sorting still goes to the query: Code, then the first column, name.
                Assert.EndsWith("ORDER BY (code) ASC, (name) ASC", list.GetListQuery().TrimEnd());
                int iCleared = dropApple.Cleared;
                // Clear calls ClearCache on the active extension once, while the inactive one is
                // never asked and stays at 0.
                list.Clear();
                Assert.Equal(iCleared + 1, dropApple.Cleared);
                Assert.Equal(0, inactive.Cleared);
            }
        }

        /// <summary>
        /// Counts ClearCache calls in Cleared. Clone is MemberwiseClone, a shallow copy that shares
        /// the filter delegate.
        /// </summary>
        private class Extension : DG.Controls.ListDialogExtensions.IListExtension
        {
            private readonly Func<List<ListRow>, List<ListRow>> _filter;
            public Extension(Func<List<ListRow>, List<ListRow>> filter) { _filter = filter; }
            public bool Active { get; set; } = true;
            public int Cleared;
            public List<ListRow> FilterListRows(CustomVList list, List<ListRow> rows) => _filter(rows);
            public void ClearCache() => Cleared++;
            public object Clone() => MemberwiseClone();
        }

        /// <summary>
        /// Implements the other IListExtension, which has GetAdditionalColumns (none here) and no
        /// ClearCache, with Active fixed at true.
        /// </summary>
        private class ObsoleteExtension : IListExtension
        {
            private readonly Func<List<ListRow>, List<ListRow>> _filter;
            public ObsoleteExtension(Func<List<ListRow>, List<ListRow>> filter) { _filter = filter; }
            public bool Active => true;
            public IEnumerable<ColumnInfo> GetAdditionalColumns(CoListDialog dialog) => new ColumnInfo[0];
            public List<ListRow> FilterListRows(CustomVList list, List<ListRow> rows) => _filter(rows);
            public object Clone() => MemberwiseClone();
        }
    }
}
