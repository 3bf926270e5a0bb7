namespace DG.Controls
{
    /// <summary>
    /// Defines a contract for controls with a specific type and leaf status in application UI hierarchies.
    /// </summary>
    /// <remarks>Implement this interface to provide consistent identification and behavior for controls that
    /// need to indicate their type and whether they represent the end of a hierarchical branch.</remarks>
    public interface IDGControl
	{
        /// <summary>
        /// Identifies the kind of control as a string.
        /// </summary>
        string ControlType { get; }

        /// <summary>
        /// True when the control ends its branch of the hierarchy and holds no child controls.
        /// </summary>
        bool IsLeaf { get; }
	}
}
