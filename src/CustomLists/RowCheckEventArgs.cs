using System;

namespace DG.Controls.CustomLists
{
    public class RowCheckEventArgs : EventArgs
    {
        /// <summary>
        /// A RowCheck handler can change NewValue; the row keeps the value it ends with.
        /// </summary>
        public RowCheckEventArgs(int index, bool newValue, bool currentValue)
        {
            Index = index;
            NewValue = newValue;
            CurrentValue = currentValue;
        }

        public int Index { get; }

        public bool NewValue { get; set; }

        public bool CurrentValue { get; }
    }
}
