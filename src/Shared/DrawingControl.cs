/*
 * Freezes and thaws painting of a control by sending WM_SETREDRAW to its window; each
 * SuspendDrawing should be matched by a ResumeDrawing or the control stays unpainted.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Console.Shared
{
   /*
   visually freeze/thaw control. That is much faster than creating/destroying it over and over
   adapted from https://www.codeproject.com/Articles/20759/How-to-print-data-above-the-margin-in-a-RichTextBo
   */
   public class DrawingControl
   {

      #region Constants
      private const int WM_SETREDRAW = 11;
      #endregion
      #region External member
      [DllImport("user32.dll")]
      public static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);
      #endregion
      #region Public members
      public static void SuspendDrawing(Control parent)
      {
         SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
      }
      public static void ResumeDrawing(Control parent,bool bRefresh=true)
      {
         SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
         // Changes made while suspended are not drawn, so Refresh forces a full repaint; pass
         // false only when something else will repaint.
         if (bRefresh)
         {
            parent.Refresh();
         }
      }
      #endregion
   }
}
