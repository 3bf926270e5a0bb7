using System;
using System.Diagnostics;

namespace DG.Controls
{
    /// <summary>
    /// Reports the exceptions that the controls catch, and tells them when the theme changes.
    /// </summary>
    public static class DGControlErrors
    {
        public static event EventHandler ThemeChanged;

        public static void OnError(object sender, Exception ex)
        {
            Trace.WriteLine((sender == null ? "" : sender.GetType().Name + ": ") + ex);
        }

        /// <summary>
        /// Hosts call this when the theme changes, so the controls read their style again.
        /// </summary>
        public static void OnThemeChanged()
        {
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
