/*
 * Carries a row index as event data; the index is stored without any range check.
 */
using System;
using System.Windows.Forms;

namespace DG.Controls.CustomLists
{
    public class RowCheckedEventArgs : EventArgs
    {
        public RowCheckedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; set; }
    }
}
