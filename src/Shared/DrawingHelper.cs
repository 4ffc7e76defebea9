/*
 * Drawing and placement helpers: a one-pixel solid border in a fixed colour marks a selection, and
 * EnsureVisible moves a rectangle onto the primary screen when no single screen's working area
 * fully contains it.
 */
using System;
using System.Drawing;
using System.Linq;
using DevExpress.XtraGrid;
using System.Windows.Forms;
using Console.Shared;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System.Windows.Forms.VisualStyles;
using DevExpress.XtraEditors;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraBars;
using Microsoft.Win32;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;

namespace Console.Shared
{
   public static class DrawingHelper
   {
      public static void DrawSelection(Graphics g, Rectangle rect)
      {
         Color cb = Color.FromArgb( 254,205,60);
         ControlPaint.DrawBorder(g, rect, cb, 1, ButtonBorderStyle.Solid,
                       cb, 1, ButtonBorderStyle.Solid,
                       cb, 1, ButtonBorderStyle.Solid,
                       cb, 1, ButtonBorderStyle.Solid);
      }
      private static bool IsCompletelyVisibleOnAnyScreen(Rectangle rect)
      {
         foreach (Screen screen in Screen.AllScreens)
         {
            // Containment is tested per screen, so a rectangle straddling two monitors counts as
            // not visible.
            if (screen.WorkingArea.Contains(rect))
            {
               return true;
            }
         }
         return false;
      }
      public static void EnsureVisible(ref Rectangle rc)
      {
         if (!IsCompletelyVisibleOnAnyScreen(rc))
         {
            // Ok, not on any monitor. Center it on the primary monitor.

            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            // Size is kept and only the position changes: an 800x600 rectangle on a 1920x1040
            // working area at the origin lands at (560,220).
            rc.X = wa.Left + (wa.Width - rc.Width) / 2;
            rc.Y = wa.Top + (wa.Height - rc.Height) / 2;
         }
      }
   }
}
