namespace DG.Controls.Filter
{
    /// <summary>
    /// Specifies the visibility state of search controls in the user interface.
    /// </summary>
    /// <remarks>Use this enumeration to control whether search controls are hidden, collapsed to an icon, or
    /// fully visible.</remarks>
    public enum enmSearchControlsMode : int
    {
        /// <summary>
        /// Indicates that the search controls are not visible in the user interface.
        /// </summary>
        sHidden = 0,

        /// <summary>
        /// Reduces the search controls to their smallest visible representation, typically displaying only the
        /// essential icons.
        /// </summary>
        sCollapsed,

        /// <summary>
        /// Specifies that all search controls are fully displayed and expanded for user interaction.
        /// </summary>
        sExpanded,
    }
}
