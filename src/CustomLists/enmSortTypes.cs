namespace DG.Controls.CustomLists
{
    /// <summary>
    /// Specifies the available sort types for list views, determining how items are ordered.
    /// </summary>
    /// <remarks>Use enmSortTypes to indicate the sorting behavior of a list view, such as alphabetical,
    /// numeric, date-based, or custom sorting. Choose the appropriate sort type to match the data and user
    /// requirements.</remarks>
    public enum enmSortTypes : int
    {
        /// <summary>
        /// Indicates that the list is not explicitly sorted.
        /// </summary>
        lvSortUnset = -1,

        /// <summary>
        /// Specifies alphabetical sorting order for list elements.
        /// </summary>
        lvSortAlpha = 0,

        /// <summary>
        /// Specifies sorting by date.
        /// </summary>
        lvSortDate,

        /// <summary>
        /// Specifies sorting by numeric value.
        /// </summary>
        lvSortNumber,

        /// <summary>
        /// Sorts by the checked state of rows.
        /// </summary>
        lvSortChecked,

        /// <summary>
        /// Sorts by the image shown in the field.
        /// </summary>
        lvSortIcon,

        /// <summary>
        /// Sorts text that mixes letters and numbers.
        /// </summary>
        lvSortAlphaNumber,

        /// <summary>
        /// Sorts by the row key value.
        /// </summary>
        lvSortKey,

        /// <summary>
        /// Only lvSortUnset has an explicit value; these later members take consecutive values
        /// after lvSortAlpha, so their order fixes their numbers.
        /// </summary>
        lvLegal,

        lvInterval,
    }
}
