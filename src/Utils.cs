/*
 * Static helpers for the controls: reading a control's own visibility flag through reflection,
 * painting a border for a BorderStyle, and mapping a result column's .NET type to a sort type. The
 * two reflection lookups run once, and ControlStateVisible chooses among them at each call.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DG.Controls.CustomLists;

namespace DG.Controls
{
    public static class Utils
    {
        // The control's own Visible setting is internal: GetState on .NET Framework, is_visible on Mono.
        private static readonly MethodInfo _miGetState = typeof(Control).GetMethod("GetState", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
        /// <summary>
        /// GetMethod and GetField return null when the runtime has no such member, so either or
        /// both of these may be null.
        /// </summary>
        private static readonly FieldInfo _fiIsVisible = typeof(Control).GetField("is_visible", BindingFlags.Instance | BindingFlags.NonPublic);
        private const int STATE_VISIBLE = 0x2;

        /// <summary>
        /// The control's own Visible setting, whether or not its parent is shown.
        /// </summary>
        public static bool ControlStateVisible(Control oControl)
        {
            // Tries GetState first, then the is_visible field, and falls back to the public
            // Visible property, which reads false whenever a parent is hidden.
            if (_miGetState != null)
            {
                return (bool)_miGetState.Invoke(oControl, new object[] { STATE_VISIBLE });
            }
            return _fiIsVisible != null ? (bool)_fiIsVisible.GetValue(oControl) : oControl.Visible;
        }

        public static void DrawControlBorder(Graphics g, Control oControl, Rectangle rcBounds, bool bFocused, BorderStyle enmBorderStyle)
        {
            // BorderStyle.None draws nothing, since no case matches it; only FixedSingle changes
            // with focus, and Fixed3D is always sunken.
            switch (enmBorderStyle)
            {
                case BorderStyle.FixedSingle:
                    ControlPaint.DrawBorder(g, rcBounds, bFocused ? SystemColors.Highlight : SystemColors.ControlDark, ButtonBorderStyle.Solid);
                    break;
                case BorderStyle.Fixed3D:
                    ControlPaint.DrawBorder3D(g, rcBounds, Border3DStyle.Sunken);
                    break;
            }
        }

        /// <summary>
        /// The sort type of a result column's .NET type.
        /// </summary>
        public static enmSortTypes ConvertSortTypes(Type oType)
        {
            // A Nullable<T> such as int? gives TypeCode.Object and null gives Empty, so both fall
            // to lvSortAlpha, as do string and char.
            switch (Type.GetTypeCode(oType))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // CustomList parses these as decimals, so "9" sorts before "10", which it
                    // would not do as text.
                    return enmSortTypes.lvSortNumber;
                case TypeCode.DateTime:
                    return enmSortTypes.lvSortDate;
                case TypeCode.Boolean:
                    // CustomList sorts this type by each row's Checked state, not by the field's
                    // text.
                    return enmSortTypes.lvSortChecked;
                default:
                    return enmSortTypes.lvSortAlpha;
            }
        }
    }
}
