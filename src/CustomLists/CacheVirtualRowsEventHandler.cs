using System.Collections.Generic;

namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Represents a method that handles requests for caching virtual list rows in a custom list control.
    /// </summary>
    /// <remarks>Attach handlers to this delegate to customize how virtual rows are generated or cached
    /// when the list control requires data for virtualization. This enables efficient rendering of large datasets by
    /// retrieving only the necessary rows on demand.</remarks>
    /// <param name="sender">The source of the event, typically the custom list control.</param>
    /// <param name="args">Event data containing information about the requested cache operation, such as the range of rows to
    /// retrieve or cache.</param>
    /// <returns>A list of ListRow objects representing the rows to be cached or displayed. The list may be empty if no rows
    /// are available for the requested range.</returns>
    public delegate List<ListRow> CacheVirtualRowsEventHandler(object sender, DGCacheVirtualRowsEventArgs args);
}
