/*
 * Finds case-insensitive occurrences of a channel name within a span of text and replaces them.
 * FindChanInLine yields ascending match offsets, or null when none match; ReplaceChanInLine takes
 * that list and shifts each offset by the length change of earlier replacements.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Console.Shared;
using DevExpress.XtraEditors.Controls;

 
namespace Console.Shared
{
   public static class FindHelper
   {


      public static List<int> FindChanInLine(string FullText, string ChanName, PropertyManager.FindTypeEnum FindType, int LineStart = 0, int LineEnd = -1)
      {
         if (string.IsNullOrEmpty(FullText) || string.IsNullOrEmpty(ChanName)) return null;

         List<int> Indexes = null;
         if (LineEnd < 0)
         {
            LineEnd = FullText.Length - 1;
            // A one-character text equal to the name, ignoring case, returns offset 0 without any
            // boundary checks.
            if (LineEnd == 0 && 1 == FullText.Length && 0 == StringComparer.InvariantCultureIgnoreCase.Compare(FullText, ChanName))
            {
               //degenerate case when FullText and ChanName lengths are the same and link is a single match
               return new List<int>() { 0 };
            }
         }
         while (LineStart <= LineEnd)
         {
            int Found = FullText.IndexOf(ChanName, LineStart, LineEnd - LineStart + 1, StringComparison.InvariantCultureIgnoreCase);
            if (Found < 0) break;

            bool bOk = false;
            // Text mode accepts any substring; otherwise the characters just before and after the
            // match must be rejected by RDBIsCharValidForChanName, with the text start or LineEnd
            // counting as a boundary.
            if (FindType == PropertyManager.FindTypeEnum.Text)
            {
               bOk = true;
            }
            else if (Found == 0 || !RDB.RDBIsCharValidForChanName(FullText[Found - 1], -1))
            {
               if (Found + ChanName.Length - 1 == LineEnd)
               {
                  bOk = true;
               }
               else if (!RDB.RDBIsCharValidForChanName(FullText[Found + ChanName.Length], -1))
               {
                  bOk = true;
               }
            }

            if (bOk)
            {
               if (Indexes == null)
               {
                  Indexes = new List<int>();
               }
               Indexes.Add(Found);
            }
            // Search resumes past the whole match, so overlapping matches are skipped.
            LineStart = Found + ChanName.Length;
         }
         return Indexes;
      }

      public static void ReplaceChanInLine(ref string FullText, string OldName, string NewName, List<int> Found, out int Tweak)
      {
         Tweak = 0;
         for (int n = 0; n < Found.Count; n++)
         {
            // Found must be ascending; each offset is shifted and written back. Replacing "A1"
            // with "B22" at {0,5} edits at 0 then 6, leaving Found {0,6} and Tweak 2.
            int nC = Found[n] += Tweak;
            FullText = FullText.Substring(0, nC) + NewName + FullText.Substring(nC + OldName.Length);
            Tweak += NewName.Length - OldName.Length;
         }
      }
      public static void ReplaceChanInLine(ref string FullText, string OldName, string NewName, List<int> Found)
      {
         int Tweak;
         ReplaceChanInLine(ref FullText, OldName, NewName, Found, out Tweak);
      }
   }

}
