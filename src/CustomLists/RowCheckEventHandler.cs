namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Represents the method that will handle events related to the checking of a row in a custom list control.
    /// </summary>
    /// <param name="sender">The source of the event, typically the custom list control where the rows are checked.</param>
    /// <param name="args">Event data that describes the row check event.</param>
    public delegate void RowCheckEventHandler(object sender, RowCheckEventArgs args);
}
