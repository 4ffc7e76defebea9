using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Console.Shared
{
    public static class ControlExtensions
    {
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr _SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static IntPtr SendMessage(this IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return _SendMessage(hWnd, msg, wParam, lParam);
        }

        /// <summary>Brings the form of the window to the top, activating it when asked.</summary>
        public static void ShowWindowTop(this IntPtr hWnd, bool Activate)
        {
            Control c = Control.FromHandle(hWnd);
            Form f = c as Form ?? c?.FindForm();
            if (f == null)
                return;
            f.BringToFront();
            if (Activate && !f.ContainsFocus) // an active window keeps its focus (Mono's Activate of an MDI frame moves it to the child)
                f.Activate();
        }

        public static void Restore(this Form form)
        {
            if (form.WindowState == FormWindowState.Minimized)
                form.WindowState = FormWindowState.Normal;
            form.BringToFront();
        }

        public static bool HasLeft(this MouseButtons buttons)
        {
            return (buttons & MouseButtons.Left) != 0;
        }

        public static bool HasAnyValue<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }
}
