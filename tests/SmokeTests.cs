using System.Linq;
using DG.Controls.CustomLists;
using Xunit;

namespace DG.Controls.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ClickSelects()
        {
            var list = Hosts.VirtualList(50);
            list.MultiSelect = true;
            using (var ui = new Ui(list))
            {
                var pt = Hosts.RowPoint(list, 2);
                Ui.Click(list, pt.X, pt.Y);
                Assert.Equal(new[] { 2 }, list.SelectedRows.Select(r => r.Index));
                pt = Hosts.RowPoint(list, 5);
                Ui.Click(list, pt.X, pt.Y, "shift");
                Assert.Equal(new[] { 2, 3, 4, 5 }, list.SelectedRows.Select(r => r.Index).OrderBy(i => i));
                Ui.Key("Down");
                Assert.Equal(new[] { 6 }, list.SelectedRows.Select(r => r.Index));
                Ui.Key("shift+Down shift+Down");
                Assert.Equal(new[] { 6, 7, 8 }, list.SelectedRows.Select(r => r.Index).OrderBy(i => i));
            }
        }
    }
}
