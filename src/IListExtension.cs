using System;
using DG.DB.Utils.ControlBL;
using DG.Controls.CustomLists;
using System.Collections.Generic;

namespace DG.Controls
{
    /// <summary>
    /// Defines an extension point for filtering or augmenting list rows in a list dialog control.
    /// </summary>
    /// <remarks>Implement this interface to customize how rows are filtered or displayed in a list dialog.</remarks>
    [Obsolete("Use DG.Controls.ListDialogExtensions.IListExtension instead")]
    public interface IListExtension : IListDialogExtension, ICloneable
	{
        /// <summary>
        /// Both this member and the interface are marked obsolete; callers should move to the newer
        /// ListDialogExtensions interface.
        /// </summary>
        [Obsolete("Use ListDialogExtension.FilterColumns() instead")]
        IEnumerable<ColumnInfo> GetAdditionalColumns(CoListDialog dialog);

        /// <summary>
        /// Same signature as the newer IListExtension.FilterListRows, so filtering logic can move
        /// across unchanged.
        /// </summary>
        List<ListRow> FilterListRows(CustomVList list, List<ListRow> rows);
	}
}
