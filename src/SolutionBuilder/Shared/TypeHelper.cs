/*
 * Returns the DisplayNameAttribute text declared on the type itself, or an empty string when the
 * type declares none.
 */
using System;

namespace Console.Shared
{
   public static class TypeHelper
   {
      public static string GetDisplayName(Type t)
      {
         var attrs = t.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false) as System.ComponentModel.DisplayNameAttribute[];
         if (attrs.Length == 0) return "";
         return attrs[0].DisplayName;
      }
   }
}
