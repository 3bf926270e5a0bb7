/*
 * Tests CustomList as an in-memory list. Rows are built with RowAdd, FieldAdd and RowCommit or
 * through Rows, then checked by key, by Index and at display positions. Sorting is driven by
 * header clicks or Sort calls, and each column's Tag chooses how text compares. The expected
 * orders show both the per-type comparison and that equal rows keep their previous order. MakeList
 * gives each list two 80-pixel columns, which the click coordinates and the arrow probe depend on.
 */
using System;
using System.Drawing;
using System.Linq;
using DG.Controls.CustomLists;
using Xunit;

namespace DG.Controls.Tests
{
    public class CustomListTests
    {
        /// <summary>
        /// Each row array holds the row key first and then its field texts, so Fields[0] is the
        /// Name column and the key is reached only through Rows[key] and the row's Name.
        /// </summary>
        private static CustomList MakeList(params string[][] arrRows)
        {
            var list = new CustomList { EnableSorting = true };
            list.Columns.Add("Name", 80);
            list.Columns.Add("Value", 80);
            foreach (string[] arrRow in arrRows)
            {
                list.RowAdd(arrRow[0]);
                foreach (string strField in arrRow.Skip(1)) list.FieldAdd(strField);
                list.RowCommit();
            }
            return list;
        }

        private static string[] Column(CustomList list, int iColumn)
        {
            return list.Rows.Select(r => r.Fields[iColumn].Text).ToArray();
        }

        /// <summary>
        /// Scans the Ui.Snap bitmap for any pixel exactly Color.Blue in a 20 by 12 block that ends
        /// just left of x 82 + 80 × column. For column 0 that is x 62–81 and y 2–13.
        /// </summary>
        private static bool SortArrowShown(CustomList list, int iColumn)
        {
            Bitmap bmp = Ui.Snap(list);
            int iRight = 82 + 80 * iColumn;
            return Enumerable.Range(iRight - 20, 20).Any(x => Enumerable.Range(2, 12).Any(y => bmp.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb()));
        }

        [Fact]
        public void RowsBuiltAddedAndRemovedShowInTheList()
        {
            var list = MakeList(new[] { "k1", "one", "1" }, new[] { "k2", "two", "2" });
            using (new Ui(list))
            {
                Assert.Equal(2, list.VirtualListSize);
                Assert.Equal("two", list.GetRowAt(Hosts.RowPoint(list, 1).Y).Fields[0].Text);

                // A single FieldAdd after SetRowForUpdate rewrites only the first field: the
                // committed row is expected as uno, 1, keeping the old second field, and RowCommit
                // returns that row.
                list.SetRowForUpdate(0);
                list.FieldAdd("uno");
                ListRow row = list.RowCommit();
                Assert.Equal("uno", list.Rows["k1"].Fields[0].Text);
                Assert.Equal(new[] { "uno", "1" }, row.Fields.Select(f => f.Text));

                // Inserting at index 1 moves k2 from index 1 to 2, which the Index check below
                // expects.
                list.Rows.Insert(1, "k3", -1).Fields.AddRange(new[] { "three", "3" });
                Assert.Equal(3, list.VirtualListSize);
                Ui.Pump();
                Assert.Equal("three", list.GetRowAt(Hosts.RowPoint(list, 1).Y).Fields[0].Text);
                Assert.Equal(2, list.Rows["k2"].Index);
                list.Rows.Add("k4", -1).Fields.AddRange(new[] { "four", "4" });
                Assert.Equal("four", list.GetFieldText(3, 0));

                // The clicked row k2 stays selected while the two removals shift its index from 2
                // to 1 and then to 0.
                Hosts.ClickRow(list, 2);
                list.Rows.Remove(list.Rows["k3"]);
                Assert.Equal(new[] { "uno", "two", "four" }, Column(list, 0));
                Assert.Equal(1, list.Rows["k2"].Index);
                Assert.Null(list.Rows["k3"]);
                list.Rows.RemoveAt(0);
                Assert.Equal(2, list.VirtualListSize);
                Ui.Pump();
                Assert.Equal("two", list.GetRowAt(Hosts.RowPoint(list, 0).Y).Fields[0].Text);
                Assert.Equal(new[] { "two" }, list.SelectedRows.Select(r => r.Fields[0].Text));

                // Rows.Clear also empties the selection and the key lookup; list.Clear below is
                // expected to give the same empty list after a fresh row.
                list.Rows.Clear();
                Assert.Equal(0, list.VirtualListSize);
                Assert.Empty(list.SelectedRows);
                Assert.Null(list.Rows["k2"]);
                list.RowAdd("k5");
                list.FieldAdd("five");
                list.RowCommit();
                list.Clear();
                Assert.Empty(list.Rows);
                Assert.Equal(0, list.VirtualListSize);
            }
        }

        [Fact]
        public void HeaderClickSortsInMemoryAndTogglesDirection()
        {
            var list = MakeList(new[] { "k1", "pear", "10" }, new[] { "k2", "apple", "9" }, new[] { "k3", "fig", "100" });
            // Only column 1 compares as numbers; column 0 keeps the default text comparison.
            list.Columns[1].Tag = enmSortTypes.lvSortNumber;
            int iClicked = -1;
            CustomVList.SortColumnChangingEventArgs changing = null;
            list.ColumnClick += (s, e) => iClicked = e.Column;
            list.SortColumnChanging += (s, e) => changing = e;
            using (new Ui(list))
            {
                Assert.False(SortArrowShown(list, 0));
                // With MakeList's 80-pixel widths, x 40 falls in column 0 and x 120 in column 1. A
                // first click on a column sorts it ascending, and a second click on the same
                // column turns it descending.
                Ui.Click(list, 40, 8);
                Assert.Equal(0, iClicked);
                Assert.Equal(0, changing.iSortColumnNew);
                Assert.Equal(0, list.SortKey);
                Assert.Equal(new[] { "apple", "fig", "pear" }, Column(list, 0));
                Assert.Equal("apple", list.GetRowAt(Hosts.RowPoint(list, 0).Y).Fields[0].Text);
                Assert.True(SortArrowShown(list, 0));

                Ui.Click(list, 40, 8);
                Assert.Equal(enmSortDirection.Descending, list.Sorting);
                Assert.Equal(new[] { "pear", "fig", "apple" }, Column(list, 0));

                Ui.Click(list, 120, 8);
                Assert.Equal(1, list.SortKey);
                Assert.Equal(enmSortDirection.Ascending, changing.SortDirectionNew);
                // Numeric comparison gives 9, 10, 100, where text comparison would give 10, 100,
                // 9; pear with 10 therefore sits at index 1.
                Assert.Equal(new[] { "9", "10", "100" }, Column(list, 1));
                Assert.Equal(1, list.Rows["k1"].Index);

                // A handler can change the column the list sorts by.
                list.SortColumnChanging += (s, e) => e.iSortColumnNew = 1;
                // The new handler sets iSortColumnNew to 1, so Sort(0, true) sorts column 1 and
                // SortKey reads 1.
                list.Sort(0, true);
                Assert.Equal(1, list.SortKey);

                // Row 0 is apple with 9 after the numeric sort. It becomes zzz with 1000, and
                // ReSort applies the column-1 key again, so it moves last: 10, 100, 1000.
                list.SetRowForUpdate(0);
                list.FieldAdd("zzz");
                list.FieldAdd("1000");
                list.RowCommit();
                list.ReSort();
                Assert.Equal(new[] { "10", "100", "1000" }, Column(list, 1));
            }
        }

        /// <summary>
        /// Unset text ignores case, since ordinal order would put B2 before a. For numbers, the
        /// non-numeric x and empty text come first in input order, and 1,000 reads as 1000. Dates
        /// likewise put soon and empty first. Alphanumeric compares letters, then number, then the
        /// rest: A, then A9, then A09x (also 9, with the suffix x), then A10 and B1.
        /// </summary>
        [Theory]
        [InlineData(enmSortTypes.lvSortUnset, new[] { "b", "", "B2", "a" }, new[] { "", "a", "b", "B2" })]
        [InlineData(enmSortTypes.lvLegal, new[] { "b", "a" }, new[] { "a", "b" })]
        [InlineData(enmSortTypes.lvSortNumber, new[] { "10", "x", "-2", "", "9.5", "1,000" }, new[] { "x", "", "-2", "9.5", "10", "1,000" })]
        [InlineData(enmSortTypes.lvSortDate, new[] { "2024-03-01", "soon", "2023-12-31", "" }, new[] { "soon", "", "2023-12-31", "2024-03-01" })]
        [InlineData(enmSortTypes.lvSortAlphaNumber, new[] { "A10", "A9", "B1", "A09x", "A" }, new[] { "A", "A9", "A09x", "A10", "B1" })]
        public void EachSortTypeOrdersTextAndKeepsTies(enmSortTypes enmType, string[] arrValues, string[] arrSorted)
        {
            // Each value becomes the column-0 text of a row keyed k0, k1 and so on; the expected
            // arrays also fix where ties land.
            var list = MakeList(arrValues.Select((v, i) => new[] { "k" + i, v, "" }).ToArray());
            list.Columns[0].Tag = enmType;
            list.Sort(0, enmSortDirection.Ascending);
            Assert.Equal(arrSorted, Column(list, 0));
        }

        [Fact]
        public void CheckedIconAndKeySortTypes()
        {
            // Keys run k3, k1, k2, k0 against the texts a to d, so the key sort at the end has to
            // reorder them.
            var list = MakeList(new[] { "k3", "a", "" }, new[] { "k1", "b", "" }, new[] { "k2", "c", "" }, new[] { "k0", "d", "" });
            list.Rows["k1"].Checked = true;
            list.Rows["k1"].Fields[1].ImageKey = "z";
            list.Rows["k2"].Fields[1].ImageKey = "m";
            list.Columns[1].Tag = enmSortTypes.lvSortIcon;
            // Rows without an icon, a and d, come first in their present order, then m (c) before
            // z (b).
            list.Sort(1, enmSortDirection.Ascending);
            Assert.Equal(new[] { "a", "d", "c", "b" }, Column(list, 0));
            list.Columns[0].Tag = enmSortTypes.lvSortChecked;
            // Descending puts the one checked row, b, first. The unchecked a, d and c keep the
            // order the icon sort left.
            list.Sort(0, enmSortDirection.Descending);
            Assert.Equal(new[] { "b", "a", "d", "c" }, Column(list, 0));
            list.Columns[0].Tag = enmSortTypes.lvSortKey;
            // The key sort orders by row Name, and the Index values show that each row's index
            // follows its new place.
            list.Sort(0, enmSortDirection.Ascending);
            Assert.Equal(new[] { "k0", "k1", "k2", "k3" }, list.Rows.Select(r => r.Name));
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { "k0", "k1", "k2", "k3" }.Select(k => list.Rows[k].Index));
        }
    }
}
