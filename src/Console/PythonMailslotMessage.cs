/*
 * Parses a mailslot command into a script name, a function name and an argument list, and holds
 * the result. Parse accepts only text of the form \\.\mailslot\PythonEngine >> SPAWN script
 * function(args) and checks each comma-separated argument. It writes the properties only when the
 * whole text is valid. PythonFormSettings is a plain holder for a window's location, size and
 * splitter position.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Console
{
    public class PythonMailslotMessage
    {
        public List<string> Arguments => _Arguments;
        public string ScriptName { get; set; }
        public string FunctionName { get; set; }

        private List<string> _Arguments = new List<string>();

        /// <summary>
        /// Arguments are ignored; a message counts as non-empty once either name is set.
        /// </summary>
        public bool IsEmpty()
        {
            if (!string.IsNullOrEmpty(this.ScriptName))
                return false;
            else if (!string.IsNullOrEmpty(this.FunctionName))
                return false;

            return true;
        }

        public bool Parse(string Text)
        {
            string s;

            int iPos = Text.IndexOf(">>");
            // A position of 0 is rejected too, so some text must come before the ">>" separator.
            if (iPos <= 0)
                return false;

            s = Text.Substring(0, iPos).Trim();
            // The mailslot prefix is compared case-insensitively, while "SPAWN" below must match
            // exactly.
            if (0 != string.Compare(@"\\.\mailslot\PythonEngine", s, true))
                return false;

            Text = Text.Substring(iPos + 2).Trim();
            if (Text.Length == 0 || Text[Text.Length - 1] != ')')
                return false;
            Text = Text.Substring(0, Text.Length - 1);

            iPos = Text.IndexOf("(");
            if (iPos <= 0)
                return false;

            s = Text.Substring(0, iPos).Trim();
            s = s.Replace("\t", " ");
            int n = s.Length;
            // Collapses runs of spaces, after tabs become spaces, so the split yields exactly
            // three tokens; for example, "SPAWN  a.py\trun" becomes "SPAWN a.py run".
            while (true)
            {
                s = s.Replace("  ", " ");
                if (s.Length == n)
                    break;
                n = s.Length;
            }


            string[] args = s.Split(' ');
            if (3 != args.Length || "SPAWN" != args[0])
                return false;

            StringBuilder sb = new StringBuilder(256);
            List<string> Arguments = new List<string>();

            bool InQuote = false;
            // Commas inside double quotes stay part of the argument, and the quotes are kept; for
            // run(1, "x, y") the list is 1 and "x, y" with its quotes.
            for (iPos = iPos + 1; iPos < Text.Length; iPos++)
            {
                char c = Text[iPos];
                if (',' == c)
                {
                    if (!InQuote)
                    {
                        Arguments.Add(sb.ToString());
                        sb.Clear();
                        continue;
                    }
                    else
                        sb.Append(c);
                }
                else if ('\"' == c)
                {
                    InQuote = !InQuote;
                    sb.Append(c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            if (sb.Length > 0)
            {
                Arguments.Add(sb.ToString());
            }
            for (iPos = 0; iPos < Arguments.Count; iPos++)
            {
                Arguments[iPos] = Arguments[iPos].Trim();
                string arg = Arguments[iPos];
                // An empty argument, as in f(a,,b) or f( ), makes the whole parse fail, while f()
                // gives an empty list.
                if (arg.Length == 0)
                    return false;
                if (arg.Length >= 2)
                {
                    bool HasLeadingQuote = ('\"' == arg[0]);
                    bool HasTrailngQuote = ('\"' == arg[arg.Length - 1]);
                    if (HasLeadingQuote != HasTrailngQuote)
                        return false;

                    // An unquoted argument of two or more characters may not contain a space.
                    if (!HasLeadingQuote && !HasTrailngQuote)
                    {
                        if (arg.IndexOf(' ') >= 0)
                            return false;
                    }
                }
            }

            this.ScriptName = args[1];
            this.FunctionName = args[2];
            this._Arguments = Arguments;
            return true;
        }
    }

    internal class PythonFormSettings
    {
        public System.Drawing.Point Location;
        public int Width;
        public int Height;
        public int SplitterPosition;
    }
}
