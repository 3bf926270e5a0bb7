using System.Windows.Forms;

namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Represents the method that will handle the event raised when a column header in a list is clicked.
    /// </summary>
    /// <param name="sender">The source of the event, typically the list control that was clicked.</param>
    /// <param name="e">A ColumnClickEventArgs object that contains the event data, including the column
    /// that was clicked.</param>
    public delegate void ColumnClickEventHandler(object sender, ColumnClickEventArgs e);
}
