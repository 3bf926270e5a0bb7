using System.Windows.Forms;
using System.Drawing;

namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Defines the behavior and properties for a field within a custom list control, including its appearance and
    /// relationship to a parent row.
    /// </summary>
    /// <remarks>Implement this interface to create custom list fields that can be used with the CustomVList
    /// control. Details such as foreground and background colors, font, and image assignment are exposed for
    /// customization.</remarks>
    public interface ListField
    {

	    #region Public Properties	
        /// <summary>
        /// Displayed text of the field; Tag carries any caller data alongside it.
        /// </summary>
        string Text { get; set; }

        object Tag { get; set; }

        Color ForeColor { get; set; }

        Color BackColor { get; set; }

        /// <summary>
        /// Key of the image shown in the field, if any.
        /// </summary>
        string ImageKey { get; set; }

        /// <summary>
        /// Gets the bounds of the field
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// Gets the parent row. 
        /// </summary>
        ListRow ParentRow { get; }

        /// <summary>
        /// Gets or sets the Font used for rendering this field
        /// </summary>
        Font Font { get; set; }

        /// <summary>
        /// If <code>true</code>, then whitespace within the field <see cref="Text"/> will be shown
        /// as such.
        /// </summary>
        bool PreserveWhitespace { get; set; }
        #endregion Public Properties	

    }


}
