/*
 * Declares a cloneable list dialog extension that takes a CustomVList and a list of its rows and
 * returns a row list, plus a cache reset.
 */
using System;
using System.Collections.Generic;
using DG.Controls.CustomLists;
using DG.DB.Utils.ControlBL;

namespace DG.Controls.ListDialogExtensions
{
    public interface IListExtension : IListDialogExtension, ICloneable
	{
        List<ListRow> FilterListRows(CustomVList list, List<ListRow> rows);

        /// <summary>
        /// Clears the cached mapping.
        /// </summary>
        void ClearCache();
	}
}
