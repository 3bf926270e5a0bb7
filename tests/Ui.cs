/*
 * Hosts one control on a form at the screen origin, drives it with xdotool and takes its picture
 * for pixel checks. The constructor docks and shows the control, then pumps messages. Each XDo
 * call waits for xdotool to exit and pumps 250 ms more, so the control has handled the X events
 * before the caller asserts. Tests run one at a time because they all share one pointer and
 * keyboard.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DG.Controls.Tests
{
    /// <summary>
    /// Shows a control on a form under Xvfb and sends it real mouse clicks and keys through xdotool.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        public readonly Form Form = new Form { Width = 420, Height = 300, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };

        public Ui(Control oControl)
        {
            oControl.Dock = DockStyle.Fill;
            Form.Controls.Add(oControl);
            Form.Show();
            Form.Activate();
            Pump();
        }

        /// <summary>
        /// Runs the message loop for a fixed time in 10 ms steps, because events from xdotool can
        /// arrive after the queue looks empty.
        /// </summary>
        public static void Pump(int iMilliseconds = 250)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < iMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void XDo(string strArgs)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", strArgs) { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
            Pump();
        }

        public static void Click(Control oControl, int x, int y, string strModifier = null, int iClicks = 1)
        {
            // The list reads the modifier keys as they stand, so each key is pressed and taken in first.
            Point pt = oControl.PointToScreen(new Point(x, y));
            if (strModifier != null) { XDo("keydown " + strModifier); }
            // click --repeat 2 produces a double click; the short sleep lets the pointer move land
            // before the button is pressed.
            XDo(string.Format("mousemove {0} {1} sleep 0.05 click --repeat {2} 1", pt.X, pt.Y, iClicks));
            if (strModifier != null) { XDo("keyup " + strModifier); }
        }

        public static void Key(string strKeys)
        {
            XDo("key " + strKeys);
        }

        public static Bitmap Snap(Control oControl)
        {
            // The bitmap matches the control's current size, so pixel coordinates are client
            // coordinates; the caller owns it.
            Bitmap bmp = new Bitmap(oControl.Width, oControl.Height);
            oControl.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
