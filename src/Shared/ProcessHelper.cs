using Console.Shared;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;


namespace Console.Shared
{
   public static class ProcessHelper
   {
      /// <summary>
      /// gets full command line used to start process
      /// </summary>
      /// <param name="proc"></param>
      /// <returns></returns>
      public static string GetCommandLine(Process proc)
      {
         string Result = "";
         // get all instances of Win32_Process class
         ManagementClass mc = new
             ManagementClass("Win32_Process");
         // Every Win32_Process instance is enumerated through WMI. The result is "" when no
         // instance matches the process id or its CommandLine is null.
         foreach (ManagementObject mo in mc.GetInstances())
         {
            // WMI reports ProcessId as an unsigned 32-bit value, so the unbox must use UInt32
            // exactly.
            UInt32 ProcId = (UInt32)mo["ProcessId"];
            if (proc.Id == ProcId)
            {
               if (mo["CommandLine"] != null)
               {
                  Result = mo["CommandLine"].ToString();
                  break;
               }
            }
         }
         return Result;
      }

      /// <summary>
      /// application reccord (ini) file contains command-line string used to run an application.
      /// It is not obvious which token is file name and which is command line argument.
      /// Special enclosers (quotes) are used when file name contain white space characters.
      /// Command line (and thus filename) must be escaped with quotes if it contains spaces
      /// </summary>
      /// <param name="CmdLine"></param>
      /// <param name="FileName"></param>
      /// <param name="Args"></param>
      public static void SplitCmdLine(string CmdLine, out string FileName, out string Args)
      {
         if (string.IsNullOrEmpty(CmdLine))
         {
            FileName = "";
            Args = "";
            return;
         }

         // A quoted path is split at the closing quote. Args keeps the text after the quote,
         // including its leading space. For example, "\"C:\Program Files\a.exe\" -x" gives
         // FileName "C:\Program Files\a.exe" and Args " -x".
         if (CmdLine[0] == '"')
         {
            // find closing quote
            int nTerminator = CmdLine.IndexOf('"',1);
            // With no closing quote the first space ends the file name. For example, "\"a b" gives
            // FileName "a" and Args "b".
            if (nTerminator < 0)
            {
               // no second quote. Assume space delimited rseults
               nTerminator = CmdLine.IndexOf(' ');
            }

            if (nTerminator < 0)
            {
               FileName = CmdLine.Substring(1);
               Args = "";
            }
            else
            {
               FileName = CmdLine.Substring(1,nTerminator-1);
               Args = CmdLine.Substring(nTerminator+1);
            }
       
         }
         else
         {
            // An unquoted line is split at its first space, so an unquoted path containing spaces
            // is cut there.
            int nTerminator = CmdLine.IndexOf(' ');
            if (nTerminator < 0)
            {
               FileName = CmdLine;
               Args = "";
               return;
            }

            FileName = CmdLine.Substring(0, nTerminator);
            Args = CmdLine.Substring(nTerminator + 1);
         }
      }

   }
}
