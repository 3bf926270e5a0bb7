using System;
using DG.DB.Utils.ControlBL;

namespace DG.Controls.ListDialogExtensions
{
    /// <summary>
    /// Defines an extension point for filtering matched rows in a lookup control list dialog.
    /// </summary>
    /// <remarks>Implement this interface to provide custom filtering logic for matched rows in a DGLookup
    /// control list dialog.</remarks>
    public interface ILookupExtension : IListDialogExtension, ICloneable
    {
        /// <summary>
        /// Returns the matched row to use for the lookup, given the row it matched.
        /// </summary>
        DGLookup.MatchedRow FilterMatchedRow(DGLookup lookup, DGLookup.MatchedRow matchedRow);
	}
}
