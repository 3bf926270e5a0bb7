using System;
using System.Windows.Forms;
using System.Drawing;

namespace DG.Controls.CustomLists
{
    public interface ListRow
    {
	    #region Public Properties	
        int Index { get; }

        string Name { get; }

        bool Selected { get; set; }

        bool Checked { get; set; }

        object Tag { get; set; }

        /// <summary>
        /// Write-only: a row sets colours and font for its fields but does not report them back.
        /// </summary>
        Color ForeColor { set; }

        Color BackColor { set; }

        /// <summary>
        /// Scrolls the parent list so this row can be seen.
        /// </summary>
        void EnsureVisible();

        /// <summary>
        /// Gets the bounds of the row
        /// </summary>
        Rectangle RowBounds { get; }

        /// <summary>
        /// Fields of the row, in the parent list's field collection type.
        /// </summary>
        CustomVList.ListFieldCollection Fields { get; }

        CustomVList ParentList { get; }

        Font Font { set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this <see cref="ListRow"/>'s key value
        /// is the current active key value of its parent <see cref="CustomVList"/>.
        /// If <code>true</code>, this row is the active key row.
        /// </summary>
        bool Active { get; set; }
        #endregion Public Properties	

    }


}
