/*
 * Checks CustomVList behaviour, mostly through real input. Each UI test builds a list with
 * Hosts.VirtualList, shows it in a Ui form, sends clicks and keys, then reads back selected or
 * checked indexes, column indexes, or pixels from Ui.Snap. Other tests work without a form,
 * covering the column collection, styles from Configuring or the registry, currency binding and
 * view rights. Tests that change shared state (a registry key, FieldLevelSecurity.UserRights)
 * clear it before they finish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DG.Controls.CustomLists;
using DG.DB.Records.SecurityBL;
using eci.stg.common.currency;
using eci.stg.common.currency.models;
using eci.stg.ui.currency.models;
using Microsoft.Win32;
using Xunit;

namespace DG.Controls.Tests
{
    public class VirtualListTests
    {
        /// <summary>
        /// Sorts the indexes so that assertions do not depend on the order in which rows were
        /// selected.
        /// </summary>
        private static int[] Selected(CustomVList list)
        {
            return list.SelectedRows.Select(r => r.Index).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void VirtualListDrawsScrollsAndKeepsScrollLocations()
        {
            // With 200 rows the list is far taller than the 300 px form, so the vertical bar must
            // show.
            var list = Hosts.VirtualList(200);
            using (new Ui(list))
            {
                Assert.True(list.Controls["vsc"].Visible);
                Assert.Equal("ab", list.GetRowAt(Hosts.RowPoint(list, 1).Y).Fields[0].Text);
                // y 6 lies in the header band, above the first row at 4 plus one line height, so a
                // non-white pixel shows the header was painted.
                Assert.NotEqual(Color.White.ToArgb(), Ui.Snap(list).GetPixel(200, 6).ToArgb());

                list.VScrollTo(100);
                Ui.Pump();
                int iFirst = Hosts.FirstVisibleIndex(list);
                // The range accepts any top row from 80 to 100, so the check does not depend on
                // exactly where VScrollTo places row 100.
                Assert.InRange(iFirst, 80, 100);

                // The position is saved before the wheel and VScrollTo move it, so
                // PopScrollLocation can be checked against iFirst.
                list.PushScrollLocation();
                Point pt = list.PointToScreen(Hosts.RowPoint(list, 3));
                list.Focus();
                // X button 5 is one wheel notch down; the list gets focus first so the wheel
                // reaches it, and the next assertion expects a scroll of exactly one row.
                Ui.XDo($"mousemove {pt.X} {pt.Y} click 5");
                Assert.Equal(iFirst + 1, Hosts.FirstVisibleIndex(list));
                list.VScrollTo(180);
                list.PopScrollLocation();
                Assert.Equal(iFirst, Hosts.FirstVisibleIndex(list));
            }

            // Three rows fit in the form, so no vertical bar is needed.
            var listShort = Hosts.VirtualList(3);
            using (new Ui(listShort))
            {
                Assert.False(listShort.Controls["vsc"].Visible);
            }
        }

        [Fact]
        public void EmptyListShowsEmptyMessage()
        {
            var list = Hosts.VirtualList(0);
            using (new Ui(list))
            {
                // Counts pixels darker than half brightness in the middle third of the height,
                // skipping 10 px at each side; this band is where an empty message would be drawn.
                Func<int> darkPixels = () =>
                {
                    Bitmap bmp = Ui.Snap(list);
                    int iDark = 0;
                    for (int x = 10; x < bmp.Width - 10; x++)
                        for (int y = bmp.Height / 3; y < bmp.Height * 2 / 3; y++)
                            if (bmp.GetPixel(x, y).GetBrightness() < 0.5) iDark++;
                    return iDark;
                };
                Assert.Equal(0, darkPixels());
                list.EmptyMessage = "No rows";
                // The threshold of 20 only requires that some text was drawn, whatever font is in
                // use.
                Assert.True(darkPixels() > 20);
            }
        }

        [Fact]
        public void SelectionByMouseAndKeys()
        {
            var list = Hosts.VirtualList(100);
            list.MultiSelect = true;
            int iChanged = 0;
            list.SelectedIndexChanged += (s, e) => iChanged++;
            using (new Ui(list))
            {
                Hosts.ClickRow(list, 2);
                Assert.Equal(new[] { 2 }, Selected(list));
                Assert.True(iChanged > 0);
                AssertEdgeClicksSelectRow(list, 0, 2);
                // Shift extends from the anchor at 2 to 5; ctrl then adds 8, and a second ctrl
                // click on 3 removes it.
                Hosts.ClickRow(list, 5, "shift");
                Assert.Equal(new[] { 2, 3, 4, 5 }, Selected(list));
                Hosts.ClickRow(list, 8, "ctrl");
                Assert.Equal(new[] { 2, 3, 4, 5, 8 }, Selected(list));
                Hosts.ClickRow(list, 3, "ctrl");
                Assert.Equal(new[] { 2, 4, 5, 8 }, Selected(list));
                // A plain click drops the multi-selection and moves the anchor to 1.
                Hosts.ClickRow(list, 1);
                Assert.Equal(new[] { 1 }, Selected(list));

                Ui.Key("Down");
                Assert.Equal(new[] { 2 }, Selected(list));
                // After Down moves to 2, two shift+Down presses give 2 to 4; shift+Up shrinks that
                // to 2 and 3, and Up from the focused row 3 selects 2 alone.
                Ui.Key("shift+Down shift+Down");
                Assert.Equal(new[] { 2, 3, 4 }, Selected(list));
                Ui.Key("shift+Up");
                Assert.Equal(new[] { 2, 3 }, Selected(list));
                Ui.Key("Up");
                Assert.Equal(new[] { 2 }, Selected(list));
                Ui.Key("End");
                // End jumps to the last index, 99 of 100 rows, and shift+End from 0 then selects
                // all 100.
                Assert.Equal(new[] { 99 }, Selected(list));
                Ui.Key("Home");
                Assert.Equal(new[] { 0 }, Selected(list));
                Ui.Key("shift+End");
                Assert.Equal(Enumerable.Range(0, 100), Selected(list));
                Ui.Key("Home");
                // The page size depends on the line height, so only a lower bound is checked, and
                // Prior only has to land within 5 rows of the first page jump.
                Ui.Key("Next");
                int iPage = Selected(list).Single();
                Assert.True(iPage > 5);
                Ui.Key("Next");
                Assert.True(Selected(list).Single() > iPage);
                Ui.Key("Prior");
                Assert.True(Selected(list).Single() < iPage + 5);
                Ui.Key("Home");
                Ui.Key("shift+Next");
                // A page jump from 0 is expected to land on iPage again, so the range runs from 0
                // to iPage inclusive.
                Assert.Equal(Enumerable.Range(0, iPage + 1), Selected(list));

                list.VScrollTo(50);
                list.SelectFirstVisibleListRow();
                int iFirst = Hosts.FirstVisibleIndex(list);
                Assert.Equal(new[] { iFirst }, Selected(list));
                // The scroll bar value goes to the helper as a pixel offset, and the row two lines
                // below the top is checked, which is iFirst + 2.
                AssertEdgeClicksSelectRow(list, ((ScrollBar)list.Controls["vsc"]).Value, iFirst + 2);
                // Name(60) is 'a' + 2 and 'a' + 8, which is "ci"; the host sets Tag to index +
                // 100, so GetRowID of row 60 is 160.
                Assert.Equal(Hosts.Name(60), list.GetFieldText(60, 0));
                Assert.Equal(160, list.GetRowID(60));
                // A y above the client area maps to no row.
                Assert.Null(list.GetRowAt(-5));
            }
        }

        /// <summary>
        /// Clicks the top and the bottom pixel line of a row as drawn (4 px below the line grid,
        /// moved up by the scroll value), and checks that the row is selected and drawn selected.
        /// </summary>
        private static void AssertEdgeClicksSelectRow(CustomVList list, int iScrollValue, int iIndex)
        {
            // For example, with a 20 px line, index 2 and no scroll, yTop is 4 + 60 = 64 and the
            // bottom check is at 82, still inside the row.
            int iLineHeight = Hosts.LineHeight(list);
            int yTop = 4 + iLineHeight * (iIndex + 1) - iScrollValue;
            foreach (int y in new[] { yTop, yTop + iLineHeight - 2 })
            {
                Ui.Click(list, 40, y);
                Assert.Equal(new[] { iIndex }, Selected(list));
                Bitmap bmp = Ui.Snap(list);
                // x 300 lies right of both columns' text, so the top and bottom of the row show
                // the plain selection fill, while 2 px into the next row the colour differs,
                // showing the highlight stays inside its row.
                Assert.Equal(bmp.GetPixel(300, yTop).ToArgb(), bmp.GetPixel(300, yTop + iLineHeight - 2).ToArgb());
                Assert.NotEqual(bmp.GetPixel(300, yTop).ToArgb(), bmp.GetPixel(300, yTop + iLineHeight + 2).ToArgb());
            }
        }

        [Fact]
        public void SingleSelectListKeepsOneRow()
        {
            // MultiSelect is left unset, so shift and ctrl clicks behave like plain clicks, and
            // shift+Down just moves the single selection.
            var list = Hosts.VirtualList(20);
            using (new Ui(list))
            {
                Hosts.ClickRow(list, 2);
                Hosts.ClickRow(list, 5, "shift");
                Assert.Equal(new[] { 5 }, Selected(list));
                Hosts.ClickRow(list, 6, "ctrl");
                Assert.Equal(new[] { 6 }, Selected(list));
                Ui.Key("shift+Down");
                Assert.Equal(new[] { 7 }, Selected(list));
            }
        }

        [Fact]
        public void CheckBoxesByStripSpaceAndDoubleClick()
        {
            // Row 4 is made inactive so the test can check that it cannot be checked.
            var list = Hosts.VirtualList(20, row => row.Active = row.Index != 4);
            list.CheckBoxes = true;
            list.CheckRowOnDoubleClick = true;
            var lstChecked = new List<int>();
            list.RowChecked += (s, e) => lstChecked.Add(e.Index);
            using (new Ui(list))
            {
                // x 8 falls on the check box at the row's left edge, so one click checks row 1 and
                // raises RowChecked exactly once.
                Hosts.ClickRow(list, 1, x: 8);
                Assert.Equal(new[] { 1 }, list.CheckedRows.Select(r => r.Index));
                Assert.Equal(new[] { 1 }, lstChecked);

                // A click at the default x 40 only selects the row; space then checks the selected
                // row.
                Hosts.ClickRow(list, 2);
                Ui.Key("space");
                Assert.Equal(new[] { 1, 2 }, list.CheckedRows.Select(r => r.Index).OrderBy(i => i));

                // The double click uses CheckRowOnDoubleClick; Contains is used because the first
                // click of the pair may also change the checked rows.
                Hosts.ClickRow(list, 3, iClicks: 2);
                Assert.Contains(3, list.CheckedRows.Select(r => r.Index));

                // An inactive row cannot be checked.
                Hosts.ClickRow(list, 4, x: 8);
                Assert.DoesNotContain(4, list.CheckedRows.Select(r => r.Index));

                // A RowCheck handler vetoes the check; RowChecked still follows.
                list.RowCheck += (s, e) => { if (e.Index == 6) e.NewValue = e.CurrentValue; };
                // Cleared so that only the event from the vetoed click is counted.
                lstChecked.Clear();
                Hosts.ClickRow(list, 6, x: 8);
                // The row is read back from its drawn line because a vetoed row is not in
                // CheckedRows.
                Assert.False(list.GetRowAt(Hosts.RowPoint(list, 6).Y).Checked);
                Assert.Equal(new[] { 6 }, lstChecked);

                // ReadOnly blocks checking even on the check box.
                list.ReadOnly = true;
                Hosts.ClickRow(list, 7, x: 8);
                Assert.DoesNotContain(7, list.CheckedRows.Select(r => r.Index));
            }
        }

        [Fact]
        public void ColumnsReorderResizeAndAutosize()
        {
            var list = Hosts.VirtualList(20);
            using (new Ui(list))
            {
                // y 8 is in the header; x 120 is the middle of Code, which spans 80 to 160 before
                // the drag.
                Point ptCode = list.PointToScreen(new Point(120, 8));
                Point ptName = list.PointToScreen(new Point(12, 8));
                Ui.XDo($"mousemove {ptCode.X} {ptCode.Y}");
                Ui.XDo("mousedown 1");
                // A 40 px move starts the column drag before the pointer reaches Name's header at
                // x 12, where release puts Code first.
                Ui.XDo($"mousemove {ptCode.X - 40} {ptCode.Y}");
                Ui.XDo($"mousemove {ptName.X} {ptName.Y}");
                Ui.XDo("mouseup 1");
                Assert.Equal(0, list.Columns[1].DisplayIndex);
                Assert.Equal(1, list.Columns[0].DisplayIndex);

                // "Name" is now the second column, from x 82 to 162: drag its right edge.
                Point ptEdge = list.PointToScreen(new Point(160, 8));
                // Moving onto the edge from 5 px left gives the list a mouse move to detect the
                // edge before the button goes down.
                Ui.XDo($"mousemove {ptEdge.X - 5} {ptEdge.Y}");
                Ui.XDo($"mousemove {ptEdge.X} {ptEdge.Y}");
                Ui.XDo("mousedown 1");
                Ui.XDo($"mousemove {ptEdge.X + 40} {ptEdge.Y}");
                Ui.XDo("mouseup 1");
                // Dragging the edge 40 px widens Name from 80 to about 120, so the range allows a
                // few pixels of rounding.
                Assert.InRange(list.Columns[0].Width, 110, 130);

                // A double click on the edge fits the column to its text.
                ptEdge = list.PointToScreen(new Point(80, 8));
                Ui.XDo($"mousemove {ptEdge.X - 5} {ptEdge.Y}");
                Ui.XDo($"mousemove {ptEdge.X} {ptEdge.Y}");
                Ui.XDo("click --repeat 2 1");
                int iFitted = list.Columns[1].Width;
                Assert.InRange(iFitted, 20, 60);
                list.Columns[1].Width = 200;
                // AutosizeColumns must return the column to the width that the double click
                // fitted.
                list.AutosizeColumns();
                Assert.Equal(iFitted, list.Columns[1].Width);
            }
        }

        [Fact]
        public void ColumnCollectionKeepsDisplayOrder()
        {
            // Collection index and display index are separate. A, B, C get 0, 1, 2; C moved to
            // display 0 gives C, A, B; inserting X at 0 gives X, C, A, B.
            var columns = new CustomVList().Columns;
            columns.Add("A");
            columns.Add("B");
            var c = columns.Add("C");
            c.DisplayIndex = 0;
            var x = columns.Insert(0, "X");
            Assert.Equal(new[] { "X", "C", "A", "B" }, Enumerable.Range(0, 4).Select(i => columns.GetColumnByDisplayIndex(i).Text));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Enumerable.Range(0, 4).Select(i => columns.GetColumnByDisplayIndex(i).DisplayIndex));
            // After the insert, collection index 1 is A; removing it leaves X, C, B, with display
            // indexes renumbered to 0, 1, 2.
            columns.Remove(columns[1]);
            Assert.Equal(new[] { "X", "C", "B" }, Enumerable.Range(0, 3).Select(i => columns.GetColumnByDisplayIndex(i).Text));
            Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, 3).Select(i => columns.GetColumnByDisplayIndex(i).DisplayIndex));
        }

        [Fact]
        public void TypeAheadSelectsFirstMatchOfSortColumn()
        {
            var list = Hosts.VirtualList(200);
            // Sorting on Name suits type-ahead, because Hosts makes names rise with the index.
            list.SortKey = 0;
            using (new Ui(list))
            {
                Hosts.ClickRow(list, 0);
                Ui.Key("c d");
                // Typing c then d searches "cd"; Name(55) is 'a' + 2 and 'a' + 3, so index 2 * 26
                // + 3 is selected.
                Assert.Equal(new[] { 2 * 26 + 3 }, Selected(list));
                Assert.Equal(2 * 26 + 3, list.FindRow(r => string.Compare(r.Fields[0].Text, "cd", StringComparison.Ordinal), false).Index);
                Assert.Null(list.FindRow(r => string.Compare(r.Fields[0].Text, "cdx", StringComparison.Ordinal), false));
                // "cdx" matches no row, so the exact search gives null, while with true the search
                // returns the next row in order, "ce" at 56.
                Assert.Equal(2 * 26 + 4, list.FindRow(r => string.Compare(r.Fields[0].Text, "cdx", StringComparison.Ordinal), true).Index);
            }
        }

        [Fact]
        public void UnorderedFindWrapsToRowZeroAndFindsNothingAsNull()
        {
            var list = Hosts.VirtualList(100);
            using (new Ui(list))
            {
                // With the view at the end, finding Tag 100 at row 0 shows the search wraps to the
                // top.
                list.VScrollTo(99);
                Ui.Pump();
                Assert.Equal(0, list.FindRow(r => (int)r.Tag == 100).Index);
                Assert.Equal(50, list.FindRow(r => (int)r.Tag == 150).Index);
                Assert.Null(list.FindRow(r => (int)r.Tag == 5000));
                Assert.Null(list.FindRow(r => (int)r.Tag == 5000, 2));
            }
        }

        [Fact]
        public void StyleFromConfiguringElseRegistryAndAgainOnThemeChange()
        {
            var list = new CustomVList();
            // Configuring is raised by Configure, and the settings placed in it decide the three
            // style properties read below.
            list.Configuring += (s, e) =>
            {
                e.Settings["ListDrawingStyle"] = CustomVList.RowDrawingStyles.NONE;
                e.Settings["ColumnDrawingStyle"] = CustomVList.ColumnDrawingStyles.LINE;
                e.Settings["EnableHotRowTracking"] = true;
            };
            list.Configure();
            Assert.Equal(CustomVList.RowDrawingStyles.NONE, list.RowDrawingStyle);
            Assert.Equal(CustomVList.ColumnDrawingStyles.LINE, list.ColumnDrawingStyle);
            Assert.True(list.EnableHotRowTracking);

            const string strKey = CustomVList.ListDialogsRegKey;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strKey))
                {
                    // These values give BAR rows plus column lines and hot tracking, as the next
                    // assertions show.
                    key.SetValue("ListViewStyle", "1");
                    key.SetValue("UseColGridlines", "1");
                    key.SetValue("UseHotTracking", "1");
                }
                var listUser = new CustomVList();
                Assert.Equal(CustomVList.RowDrawingStyles.BAR, listUser.RowDrawingStyle);
                Assert.Equal(CustomVList.ColumnDrawingStyles.LINE, listUser.ColumnDrawingStyle);
                Assert.True(listUser.EnableHotRowTracking);

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strKey))
                {
                    key.SetValue("ListViewStyle", "2");
                    key.SetValue("UseColGridlines", "0");
                }
                // OnThemeChanged makes an existing list read the changed values again: "2" gives
                // NONE rows, and "0" turns column lines off.
                DGControlErrors.OnThemeChanged();
                Assert.Equal(CustomVList.RowDrawingStyles.NONE, listUser.RowDrawingStyle);
                Assert.Equal(CustomVList.ColumnDrawingStyles.NONE, listUser.ColumnDrawingStyle);
                listUser.Dispose();
            }
            finally
            {
                // false suppresses an error if the key is already gone; removing it lets the last
                // assertion see the default LINE style.
                Registry.CurrentUser.DeleteSubKeyTree(strKey, false);
            }
            Assert.Equal(CustomVList.RowDrawingStyles.LINE, new CustomVList().RowDrawingStyle);
        }

        [Fact]
        public void RowAndFieldLooks()
        {
            var bold = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
            var list = Hosts.VirtualList(20, row =>
            {
                if (row.Index == 1) row.BackColor = Color.Red;
                if (row.Index == 2) row.Fields[0].ForeColor = Color.Blue;
                if (row.Index == 3) row.Active = false;
                if (row.Index == 4) row.Fields[1].ImageKey = "dot";
                if (row.Index == 5) row.Font = bold;
            });
            var dot = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(dot)) g.Clear(Color.Lime);
            // The image is registered under the key that row 4's second field uses.
            list.ImageList.Images.Add("dot", dot);
            using (new Ui(list))
            {
                Bitmap bmp = Ui.Snap(list);
                int y(int iLine) => Hosts.RowPoint(list, iLine).Y;
                Func<int, Func<Color, bool>, int> count = (iLine, test) =>
                    Enumerable.Range(2, 78).Count(x => test(bmp.GetPixel(x, y(iLine))) || test(bmp.GetPixel(x, y(iLine) - 2)));
                // x 75 is inside the first column but right of the two-letter text, so it shows
                // the row's background.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(75, y(1)).ToArgb());
                Assert.True(count(2, c => c.B > 150 && c.R < 100 && c.G < 100) > 0);
                Assert.Equal(Color.LightGray.ToArgb(), bmp.GetPixel(300, y(3)).ToArgb());
                // x 86 is just inside the second column, which starts near 82, where the lime
                // image is drawn.
                Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(86, y(4)).ToArgb());
                // Names "af" and "ag" are about the same width, so the bold row should have more
                // dark pixels.
                Assert.True(count(5, c => c.GetBrightness() < 0.5) > count(6, c => c.GetBrightness() < 0.5));
                // Row 8 has no custom look, so its background is white until ReadOnly or Enabled =
                // false tint it.
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(300, y(8)).ToArgb());

                list.ReadOnly = true;
                Assert.NotEqual(Color.White.ToArgb(), Ui.Snap(list).GetPixel(300, y(8)).ToArgb());
                list.ReadOnly = false;
                list.Enabled = false;
                Assert.NotEqual(Color.White.ToArgb(), Ui.Snap(list).GetPixel(300, y(8)).ToArgb());

                var field = (CustomVList.ListFieldInternal)list.GetRowAt(y(0)).Fields[1];
                field.Text = "a \n  b";
                // Runs of whitespace, including the newline, collapse to one space in DrawText,
                // while Text keeps the original.
                Assert.Equal("a b", field.DrawText);
                field.PreserveWhitespace = true;
                field.Text = "a \n  b ";
                Assert.Equal("a \n  b ", field.DrawText);
            }
        }

        [Fact]
        public void CurrencyTypeBindsOnceToChangesOfItsType()
        {
            var list = new CustomVList();
            var euro = new Currency("EUR", "€");
            list.CurrencyType = CurrencyType.Transaction;
            // The currency type can be set only once; a second set throws.
            Assert.Throws<InvalidOperationException>(() => list.CurrencyType = CurrencyType.Operating);
            CurrencyChangedEventBinder.OnCurrencyChanged(CurrencyType.Operating, euro);
            // An Operating change does not bind this list to the currency sent; ActiveCurrency
            // stays the same object as Currency.OperatingCurrency.
            Assert.Same(Currency.OperatingCurrency, list.ActiveCurrency);
            CurrencyChangedEventBinder.OnCurrencyChanged(CurrencyType.Transaction, euro);
            Assert.Same(euro, list.ActiveCurrency);
            list.Dispose();
            CurrencyChangedEventBinder.OnCurrencyChanged(CurrencyType.Transaction, new Currency("GBP", "£"));
            // After Dispose, a Transaction change to another currency leaves euro in place, so the
            // disposed list no longer follows changes.
            Assert.Same(euro, list.ActiveCurrency);
        }

        [Fact]
        public void ListHidesWhenUserLacksRightToView()
        {
            // UserRights is shared static state, so each case sets it explicitly and the test ends
            // with it empty.
            FieldLevelSecurity.UserRights.Clear();
            var list = Hosts.VirtualList(5);
            list.RightToView = 77;
            using (new Ui(list))
            {
                Assert.False(list.Visible);
            }
            FieldLevelSecurity.UserRights.Add(77);
            list = Hosts.VirtualList(5);
            list.RightToView = 77;
            using (new Ui(list))
            {
                Assert.True(list.Visible);
            }
            FieldLevelSecurity.UserRights.Clear();
            list = Hosts.VirtualList(5);
            // With RightToView set to -1, the list shows even though the user holds no rights.
            list.RightToView = -1;
            using (new Ui(list))
            {
                Assert.True(list.Visible);
            }
        }

        [Fact]
        public void DraggingARowRaisesRowDrag()
        {
            var list = Hosts.VirtualList(20);
            list.AllowDrop = true;
            ListRow dragged = null;
            list.RowDrag += (s, e) => dragged = (ListRow)e.Item;
            using (new Ui(list))
            {
                Point pt = list.PointToScreen(Hosts.RowPoint(list, 3));
                Ui.XDo($"mousemove {pt.X} {pt.Y}");
                Ui.XDo("mousedown 1");
                // Holding the button and moving 20 px down starts a drag of row 3, which RowDrag
                // reports as the dragged item.
                Ui.XDo($"mousemove {pt.X} {pt.Y + 20}");
                Ui.XDo("mouseup 1");
                Assert.Equal(3, dragged.Index);
            }
        }
    }
}
