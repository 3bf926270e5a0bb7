using DG.Controls.CustomLists;
using DG.DB.Utils.ControlBL;

namespace DG.EA.UI
{
    public static class CoListDialogUtils
    {
        /// <summary>
        /// Makes the columns of a list from its own list dialog.
        /// </summary>
        public static void CreateColumnsOnList(CustomVList oList)
        {
            CreateColumnsOnList(oList, oList.ListDialog);
        }

        /// <summary>
        /// Clears the list's columns and adds one per ColumnInfo of the dialog.
        /// </summary>
        public static void CreateColumnsOnList(CustomVList oList, CoListDialog oDialog)
        {
            oList.Columns.Clear();
            foreach (ColumnInfo oInfo in oDialog.ColumnSettings)
            {
                oList.Columns.Add(oInfo.ColumnName, oInfo.Width, oInfo.Alignment).FormatHint = oInfo.FormatHint;
            }
        }
    }
}
