/*
 * Carries the index of the single row that the view asks for.
 */
using System;

namespace DG.Controls.CustomLists
{
    public class DGRetrieveVirtualRowEventArgs : EventArgs
    {
        public DGRetrieveVirtualRowEventArgs(int rowIndex)
        {
            RowIndex = rowIndex;
        }

        public int RowIndex { get; }
    }
}
