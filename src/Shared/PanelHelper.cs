/*
 * Locates panel resources and the user control hosted inside a panel: the Panels folder sits
 * beside the executing assembly, and a panel's user control is taken to be its first child
 * control.
 */
using DevExpress.XtraBars.Docking;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Console.Shared
{
   /// <summary>
   /// See also ArtManager
   /// </summary>
   public class PanelHelper
   {
      public static string GetPanelsPath()
      {
         return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Panels";
      }

      // helper functions  to get child control of DockPanel or of Panel Form
      public static Control GetPanelUserControl(object p)
      {
         var Panel = p as Form;

         if (Panel != null)
         {
            if (Panel.Controls.Count < 1) return null;
            return Panel.Controls[0];
         }
         var DPANEL = p as DockPanel;
         if (DPANEL != null)
         {
            // A DockPanel without a ControlContainer hosts other panels; its active child is used
            // instead, one level deep, and none active returns null.
            if (DPANEL.ControlContainer == null)
            {
               if (DPANEL.ActiveChild == null) return null;
               DPANEL = DPANEL.ActiveChild;
            }

            if (DPANEL.ControlContainer.Controls.Count <= 0) return null;

            return DPANEL.ControlContainer.Controls[0];
         }
         return null;
      }
   }
}
