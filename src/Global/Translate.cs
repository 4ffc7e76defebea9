using System;
using System.Text;

namespace Console.Shared
{
    public static class Translate
    {
        public static string TranslateString(string sText)
        {
            // Null or empty text returns "" without calling the native translator.
            if(String.IsNullOrEmpty(sText))
            {
                return "";
            }
            // The first call uses a 4096 buffer. A positive return is taken as the capacity
            // needed, and the call repeats with a buffer that large.
            StringBuilder sb = new StringBuilder(4096);
            // 1st time we need to load the text into a buffer
            int capNeeded = ConsoleNativeUtil.TranslateString(sText, sb, sb.Capacity);
            if(capNeeded > 0)
            {
                sb.EnsureCapacity(capNeeded);
                // 2nd time we do the actual translation
                ConsoleNativeUtil.TranslateString(sText, sb, sb.Capacity);
            }
            return sb.ToString();
        }
    }
}
