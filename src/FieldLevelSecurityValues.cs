namespace DG.Controls
{
    /// <summary>
    /// Defines constant values used to indicate field-level security states for user-interface controls involved in
    /// search operations.
    /// </summary>
    /// <remarks>The constants in this structure are typically assigned to control tags to communicate whether
    /// a field should be ignored during searches or if its security setting has not been specified. Use these values
    /// to guide search logic and security enforcement in applications that implement field-level access controls for
    /// searches.</remarks>
    public struct FieldLevelSecurityValues
    {
        // These values are assigned to UI controls in the tags.
        // They indicate when a control must be ignored when running a search
        // (for security reasons) and when its tag has simply not been set yet.

        public const long Ignore = -1;

        /// <summary>
        /// Zero is the default for a numeric tag value, so a control whose tag was never assigned
        /// reads as NotSet rather than Ignore.
        /// </summary>
        public const long NotSet = 0;
    }
}
