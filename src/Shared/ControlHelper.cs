/*
 * Decides a permission by walking up from the control's parent: the nearest ancestor implementing
 * IPermissionProvider answers, and when none exists the decision falls to
 * SecurityHelper.CheckMenu. The control itself is never asked.
 */
using System;
using System.Security.Policy;
using System.Windows.Forms;
using Console.Shared;

namespace Console.Shared
{
   public class ControlHelper
   {
      public static bool HasPermission(Control c, string Name)
      {
         Control pa = c.Parent;
         for (; ; )
         {
            if (pa == null)
            {
               // got to the top and control doesnt implelent IPermissionProvider
               return SecurityHelper.CheckMenu(Name, true, null, false);
            }

            if (pa is IPermissionProvider Provider)
            {
               return Provider.HasPermission(Name);
            }
            pa = pa.Parent;
         }
      }
   }
}
