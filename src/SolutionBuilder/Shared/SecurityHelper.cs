/*
 * Permission checks that defer to ConsoleNativeUtil for menu options and executables.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraVerticalGrid;
using System;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace Console.Shared
{
   public struct SecurityHelper
   {
      static private string GetAllTasks(string menuoption, bool bSolutionBuilder = false)
      {
         if (bSolutionBuilder) { return "SolutionBuilder: All Tasks"; }
         return "AP: All Tasks";
      }

      /// <summary>
      /// A denied menu option is checked again against the all-tasks option, the SolutionBuilder
      /// one or the AP one depending on bSolutionBuilder, so holding that permission passes any
      /// menu check. On failure with showalert set, a level 3 notification is sent through
      /// Mailbox.Send. It carries failmsg, or the localized not-authorized text formatted with the
      /// option name.
      /// </summary>
      static public bool CheckMenu(string menuoption, bool showalert = true,
                                   string failmsg = null, bool bSolutionBuilder = false)
      {
         bool bSuccess = ConsoleNativeUtil.CheckMenuSecurity(menuoption);
         if (!bSuccess)
         {
            string overrideMenuOption = GetAllTasks(menuoption, bSolutionBuilder);
            if (!string.IsNullOrEmpty(overrideMenuOption))
            {
               bSuccess = ConsoleNativeUtil.CheckMenuSecurity(overrideMenuOption);
            }
         }
         if (!bSuccess && showalert)
         {
            if (string.IsNullOrEmpty(failmsg)) { failmsg = string.Format(Resources.ResourceManager.GetString("SecurityAlert_Not_Authorized"), menuoption); }
            Mailbox.Send("", @"\\.\mailslot\softpanel", $"$NOTIFY;LEVEL=3;TEXT={failmsg}");
         }
         return bSuccess;
      }

      static public bool CheckExecutable(string sFileName)
      {
         return ConsoleNativeUtil.CheckApplicationSecurity(sFileName);
      }
   }
}
