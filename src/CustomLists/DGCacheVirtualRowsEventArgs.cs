using System;

namespace DG.Controls.CustomLists
{
    public class DGCacheVirtualRowsEventArgs : EventArgs
    {
        /// <summary>
        /// The range of rows wanted; both ends are included.
        /// </summary>
        public DGCacheVirtualRowsEventArgs(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public int StartIndex { get; }

        public int EndIndex { get; }
    }
}
