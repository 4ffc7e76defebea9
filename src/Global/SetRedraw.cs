/*
 * Turns drawing of a control off and on by passing WM_SETREDRAW (11) straight to the default
 * window procedure for its handle, with wParam 0 to stop and 1 to restart. Resume also invalidates
 * the control so changes made while drawing was off get painted; each Suspend needs a matching
 * Resume.
 */
using System;
using System.Windows.Forms;

namespace Console.Shared
{
    public static class SetRedraw
    {
        private const int WM_SETREDRAW = 11; 

        public static void Suspend(Control control)
        {
            Message msgSuspendUpdate = Message.Create(control.Handle, WM_SETREDRAW, IntPtr.Zero,IntPtr.Zero);

            NativeWindow window = NativeWindow.FromHandle(control.Handle);
            window.DefWndProc(ref msgSuspendUpdate);
        }

        public static void Resume(Control control)
        {
            // Create a C "true" boolean as an IntPtr
            IntPtr wparam = new IntPtr(1);
            Message msgSuspendUpdate = Message.Create(control.Handle, WM_SETREDRAW, wparam,IntPtr.Zero);

            NativeWindow window = NativeWindow.FromHandle(control.Handle);
            window.DefWndProc(ref msgSuspendUpdate);

            control.Invalidate();
        }
    }
}
