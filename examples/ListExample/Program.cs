/*
 * Builds a CoListDialog that describes either a plain SELECT over sample_items or a stored
 * procedure, adds four column definitions to it, and hands it to a DBCustomVList that fills a
 * form. The rows are loaded only once the form is first shown.
 */
using System;
using System.Windows.Forms;
using DG.Common.Utils.Format;
using DG.Controls.CustomLists;
using DG.DB.Utils.ControlBL;

namespace DG.Controls.Examples
{
    /// <summary>
    /// A form with a DBCustomVList over the sample table; click a header to sort.
    /// Run with "proc" to list the same rows through the sample procedure.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Only an exact, case-sensitive first argument "proc" picks the procedure; no
            // arguments or any other value gives the SELECT query.
            bool bProc = args.Length > 0 && args[0] == "proc";
            var dialog = new CoListDialog
            {
                DialogType = "SampleItems",
                SQLSelect = bProc ? "list_sample_items" : "SELECT id, name, category, created, amount",
                SQLFrom = bProc ? "" : "FROM sample_items",
                IsProcType = bProc,
            };
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Name", Width = 140 });
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Category", Width = 90 });
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Created", Width = 150 });
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Amount", Width = 100, Alignment = HorizontalAlignment.Right, FormatHint = DataFormatHint.Currency });

            var list = new DBCustomVList { Dock = DockStyle.Fill, MultiSelect = true };
            list.SetListInfo(dialog);
            var form = new Form { Text = "DBCustomVList example", Width = 540, Height = 420 };
            form.Controls.Add(list);
            // Refresh waits until the form is first displayed, after the docked list has its size,
            // rather than running before Application.Run shows the window.
            form.Shown += (s, e) => list.Refresh();
            Application.Run(form);
        }
    }
}
