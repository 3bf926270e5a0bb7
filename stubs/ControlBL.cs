// Stand-in for the maker's list-dialog definitions: the host fills a CoListDialog with the
// query or procedure of a list and its columns.
using System.Collections.Generic;
using System.Windows.Forms;
using DG.Common.Utils.Format;

namespace DG.DB.Utils.ControlBL
{
    public class CoListDialog
    {
        public string DialogType { get; set; }

        /// <summary>
        /// The SELECT part of the query; for a procedure list, the procedure's name.
        /// </summary>
        public string SQLSelect { get; set; } = "";

        public string SQLFrom { get; set; } = "";

        public string SQLFromEx { get; set; } = "";

        public bool IsProcType { get; set; }

        public bool HasCheckboxColumnHint { get; set; }

        public string ProcName { get; set; } = "";

        /// <summary>
        /// One entry per list column.
        /// </summary>
        public List<ColumnInfo> ColumnSettings { get; set; } = new List<ColumnInfo>();

        public List<IListDialogExtension> Extensions { get; set; } = new List<IListDialogExtension>();
    }

    public class ColumnInfo
    {
        public string ColumnName { get; set; }

        public int Width { get; set; } = 100;

        public HorizontalAlignment Alignment { get; set; }

        public DataFormatHint FormatHint { get; set; }
    }

    public interface IListDialogExtension
    {
        bool Active { get; }
    }
}
