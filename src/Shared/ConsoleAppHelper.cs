/*
 * Start-up helpers for the desktop application: skin registration, browser-control emulation, UI
 * culture from the INI file and the chart library's deployment key. The static constructor sets
 * the deployment key the first time any member of the class is used.
 */
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.XtraEditors;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Console.Shared
{
   public static class ConsoleAppHelper
   {
      static ConsoleAppHelper()
      {
         SetArctionDeploymentKey();
      }

      public static void EnableSkins()
      {
         BonusSkins.Register();
         // Only a missing skins assembly is tolerated; other load errors propagate.
         try
         {
            Assembly a = Assembly.Load("AutomationPanel.Skins");
            if (null != a)
            {
               SkinManager.Default.RegisterAssembly(a);
            }
         }
         catch (FileNotFoundException)
         {
         } 
         
         DevExpress.Skins.SkinManager.EnableFormSkins();
      }
      // https://docs.microsoft.com/en-us/previous-versions/windows/internet-explorer/ie-developer/general-info/ee330730(v%3dvs.85)
      public static void SetBrowserControlEmulationVersion(uint Version)
      {
         try
         {
            string sAppFullName = AppDomain.CurrentDomain.FriendlyName;
            //HKEY_CURRENT_USER/Software/Microsoft/Internet Explorer/Main/FeatureControl/FEATURE_BROWSER_EMULATION
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.
                CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
               // The value is a DWORD named after the process's friendly name under the current
               // user's key; any registry failure is silently ignored.
               key.SetValue(sAppFullName, Version, Microsoft.Win32.RegistryValueKind.DWord);
            }
         }
         catch (Exception)
         { }
      }

      public static int SetGUILanguage()
      {
         int Result = 0;
         try
         {
            // TryParse leaves 0 for a missing or non-numeric LANGID, which keeps the current
            // culture. A nonzero value is used as a culture identifier; an unknown one throws and
            // the method returns -1, otherwise it returns the identifier applied.
            int.TryParse(INI.Read("LANGID", "0", @"\powertek.app\config.ini"), out Result);
            if (Result !=0)
            {
               System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(Result);
               System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }
         }
         catch (Exception)
         {
            Result = -1;
         }
         return Result;
      }

      public static bool SetArctionDeploymentKey()
      {
         string sKey ="<ARCTION_DEPLOYMENT_KEY>";

         bool bOk = true;
         try
         {
            string sAppPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string sFilePath = Path.Combine(sAppPath, "Arction.WinForms.Charting.LightningChartUltimate.dll");
            
            // The chart assembly is loaded from the entry assembly's folder and its static
            // SetDeploymentKey(string) invoked by reflection; a missing file, type or method ends
            // in the catch and returns false.
            Type t = Assembly.LoadFile(sFilePath).GetType("Arction.WinForms.Charting.LightningChartUltimate");
            Type[] Tlist = new Type[] { typeof(String) };
            MethodInfo Method = t.GetRuntimeMethod("SetDeploymentKey", Tlist);
            object[] args = new object[] { sKey };
            Method.Invoke(null, args);
         }
         catch (Exception)
         {
            bOk = false;
         }
         return bOk;
      }
   }
}
