namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Represents the method that will handle notifications when the checked state of a row changes in a CustomVList
    /// control.
    /// </summary>
    /// <param name="sender">The source of the event, typically the CustomVList control where the row checked state has changed.</param>
    /// <param name="args">Event data containing details about the row whose checked state was updated.</param>
    public delegate void RowCheckedEventHandler(object sender, RowCheckedEventArgs args);
}
