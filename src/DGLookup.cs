namespace DG.Controls
{
    /// <summary>
    /// The lookup control that lookup extensions filter; only its name is used here.
    /// </summary>
    public class DGLookup
    {
        public class MatchedRow
        {
        }
    }
}
