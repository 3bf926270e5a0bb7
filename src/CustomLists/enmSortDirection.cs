namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Specifies the order in which items are arranged.
    /// </summary>
    /// <remarks>Use this enumeration to indicate whether sorting is performed in ascending or descending
    /// order. The values are typically used when configuring sort operations in list or grid controls.</remarks>
    public enum enmSortDirection : int
    {
        /// <summary>
        /// Specifies that items are sorted in ascending order.
        /// </summary>
        Ascending,

        /// <summary>
        /// Specifies that items are sorted in descending order.
        /// </summary>
        Descending,
    }
}
