/*
 * Tests DBCustomList, which SetListInfo sets up from a CoListDialog and Refresh fills by running
 * the list's query; after that it sorts in memory like CustomList. As the assertions show, the
 * fruits rows are pear (code B), apple (id 2, NULL code) and fig (id 3, code A), and a first
 * Refresh gives them as pear, apple, fig. The tests cover query events and column sort types taken
 * from the result types. They also cover selection by ID, rewriting a single row, check-box
 * columns, and procedure dialogs whose parameters are placeholders filled through ProcParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Controls.CustomLists;
using DG.DB.Utils.ControlBL;
using Xunit;

namespace DG.Controls.Tests
{
    public class DBListTests
    {
        private static DBCustomList MakeList(CoListDialog dialog)
        {
            var list = new DBCustomList { EnableSorting = true };
            list.SetListInfo(dialog);
            return list;
        }

        private static string[] Names(DBCustomList list, int iColumn = 0)
        {
            return list.Rows.Select(r => r.Fields[iColumn].Text).ToArray();
        }

        [Fact]
        public void QueryListLoadsRowsAndSortsThemByResultTypes()
        {
            var lstEvents = new List<string>();
            var list = MakeList(Db.Dialog("fruits"));
            list.QueryStart += (s, e) => lstEvents.Add("start");
            list.QueryDetails += (s, e) => lstEvents.Add("details " + e.lCount);
            list.QueryComplete += (s, e) => lstEvents.Add("complete");
            using (new Ui(list))
            {
                // The events are only collected here, so the test checks that details reported 3
                // rows and that complete came last, not the whole sequence.
                list.Refresh();
                Assert.Contains("details 3", lstEvents);
                Assert.Equal("complete", lstEvents.Last());
                Assert.Equal(new[] { "pear", "apple", "fig" }, Names(list));
                Assert.Equal("apple", list.GetRowAt(Hosts.RowPoint(list, 1).Y).Fields[0].Text);
                // The Tags follow the result's column types: name and code are text, created a
                // date and amount a number.
                Assert.Equal(new object[] { enmSortTypes.lvSortAlpha, enmSortTypes.lvSortAlpha, enmSortTypes.lvSortDate, enmSortTypes.lvSortNumber }, list.Columns.Select(c => c.Tag));
                Assert.Equal(new[] { "pear" }, list.SelectedRows.Select(r => r.Fields[0].Text));

                // x 300 lands in Amount and x 230 in Created. Both ascending orders are apple,
                // fig, pear, so only the second Created click, which turns it descending, changes
                // the order.
                Ui.Click(list, 300, 8);
                Assert.Equal(new[] { "apple", "fig", "pear" }, Names(list));
                Ui.Click(list, 230, 8);
                Assert.Equal(new[] { "apple", "fig", "pear" }, Names(list));
                Ui.Click(list, 230, 8);
                Assert.Equal(new[] { "pear", "fig", "apple" }, Names(list));

                // A refresh reads the rows in query order and sorts them again.
                list.Refresh();
                Assert.Equal(new[] { "pear", "fig", "apple" }, Names(list));

                // apple's code is NULL, so the filter leaves pear and fig, still in descending
                // Created order.
                list.SetQueryWhere("WHERE code IS NOT NULL", false);
                list.Refresh();
                Assert.Equal(new[] { "pear", "fig" }, Names(list));
                // The whole query replaces the earlier filter: apple comes back even with its NULL
                // code, as the only row with id 2.
                list.SetQueryString("SELECT id, name, code, created, amount FROM fruits WHERE id = 2");
                list.Refresh();
                Assert.Equal(new[] { "apple" }, Names(list));
            }
        }

        [Fact]
        public void SelectByIdAndSelectedValues()
        {
            var list = MakeList(Db.Dialog("fruits"));
            using (new Ui(list))
            {
                // Refresh(3) selects id 3, fig, at index 2 in read order. The getters then give
                // its id, its index, its code A and the id list 3.
                list.Refresh(3);
                Assert.Equal(3, list.GetSelectedID());
                Assert.Equal(2, list.GetSelectedItemIndex());
                Assert.Equal("A", list.GetSelectedColumnText(1));
                Assert.Equal("3", list.GetSelectedItems());
                list.Refresh();
                Assert.Equal(3, list.GetSelectedID());
                list.MultiSelect = true;
                // With MultiSelect the id is added to the selection, which keeps the order 3,1.
                // Once two rows are selected, the single-row getters give 0 and -1.
                list.SelectRowByID(1);
                Assert.Equal("3,1", list.GetSelectedItems());
                Assert.Equal(0, list.GetSelectedID());
                Assert.Equal(-1, list.GetSelectedItemIndex());
                list.MultiSelect = false;
                // An id that is not in the list clears the selection rather than keeping the old
                // one.
                list.SelectRowByID(42);
                Assert.Empty(list.SelectedRows);
            }
        }

        [Fact]
        public void RefreshLineItemRewritesOrRemovesTheRow()
        {
            var list = MakeList(Db.Dialog("fruits"));
            using (new Ui(list))
            {
                list.Refresh();
                try
                {
                    // The name is changed in the database and restored in finally, so the shared
                    // fruits data reads apple again even if an assertion fails.
                    Db.Run("UPDATE fruits SET name = 'plum' WHERE id = 2");
                    // RefreshLineItem rereads row 1 by the given condition and rewrites it in
                    // place, with id 2 kept in its Tag.
                    list.RefreshLineItem(1, "id = 2");
                    Assert.Equal(new[] { "pear", "plum", "fig" }, Names(list));
                    Assert.Equal(2, (int)list.Rows[1].Tag);
                }
                finally
                {
                    Db.Run("UPDATE fruits SET name = 'apple' WHERE id = 2");
                }
                list.SetQueryWhere("WHERE code IS NOT NULL", false);
                // Under the new filter the condition finds no row, since apple's code is NULL, so
                // row 1 is removed and two rows remain.
                list.RefreshLineItem(1, "id = 2");
                Assert.Equal(new[] { "pear", "fig" }, Names(list));
                Assert.Equal(2, list.VirtualListSize);
            }
        }

        [Fact]
        public void CheckBoxListReadsCheckedStateOrSkipsTheCheckColumn()
        {
            var dialog = Db.Dialog("fruits");
            // The select puts active second. With the check-box hint and a blank ColumnInfo
            // inserted first, active becomes the check state in field 0, and name and code move to
            // fields 1 and 2. RemoveRange drops the third and fourth settings to match the shorter
            // select.
            dialog.SQLSelect = "SELECT id, active, name, code";
            dialog.HasCheckboxColumnHint = true;
            dialog.ColumnSettings.RemoveRange(2, 2);
            dialog.ColumnSettings.Insert(0, new ColumnInfo { ColumnName = "" });
            var list = new DBCustomList { CheckBoxes = true, EnableSorting = true };
            list.SetListInfo(dialog);
            using (new Ui(list))
            {
                list.Refresh();
                Assert.Equal(new[] { "pear", "fig" }, list.CheckedRows.Select(r => r.Fields[1].Text));
                Assert.Equal(new[] { "B", "", "A" }, Names(list, 2));
                // The check column gets the checked sort type. Ascending puts unchecked apple
                // before checked pear and fig, which keep their order.
                Assert.Equal(enmSortTypes.lvSortChecked, list.Columns[0].Tag);
                list.Sort(0, enmSortDirection.Ascending);
                Assert.Equal(new[] { "apple", "pear", "fig" }, Names(list, 1));
            }

            // Here the check column is named by CheckColumnText instead. The constant column Sel
            // gets no field, so name and code are fields 0 and 1, and no row comes in checked.
            dialog.SQLSelect = "SELECT id, 0 AS Sel, name, code";
            dialog.ColumnSettings.RemoveAt(0);
            list = new DBCustomList { CheckBoxes = true, CheckColumnText = "Sel" };
            list.SetListInfo(dialog);
            using (new Ui(list))
            {
                list.Refresh();
                Assert.Equal(new[] { "pear", "apple", "fig" }, Names(list));
                Assert.Equal(new[] { "B", "", "A" }, Names(list, 1));
                Assert.Empty(list.CheckedRows);
            }
        }

        [Fact]
        public void ProcedureDialogExecutesWithProcParams()
        {
            var list = MakeList(Db.ProcDialog());
            // The placeholders are filled when the text is read. @WHERE has no value yet and
            // becomes NULL, and the list supplies @SortEx as '2 ASC', the second select column,
            // name.
            list.ProcParams.Append("0, [@SortEx], [@WHERE]");
            using (new Ui(list))
            {
                // A procedure dialog rejects SetQueryWhere with ApplicationException; filtering
                // goes through the @WHERE parameter below instead.
                Assert.Throws<ApplicationException>(() => list.SetQueryWhere("WHERE id = 1", false));
                list.Refresh();
                Assert.Equal("EXEC list_items  0, '2 ASC', NULL", list.GetListQuery());
                Assert.Equal(new[] { "apple", "fig", "pear" }, Names(list));
                // Setting @WHERE and refreshing runs the procedure again with it, leaving fig and
                // pear.
                list.ProcParams.addString("@WHERE", "amount > 10");
                list.Refresh();
                Assert.Equal(new[] { "fig", "pear" }, Names(list));
            }
        }
    }
}
