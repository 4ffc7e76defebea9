/*
 * Reads and writes INI-style settings files whose paths and values may hold directory macros. Each
 * read resolves the file through FileToPath and scans it with Lookup over Lines, which caches each
 * file's lines together with its last write time; Read and INIRead also expand macros in the
 * result. Write rewrites the whole file and drops its cache entry through Save. SupportDir is
 * recomputed only when the SUPPORTDIR environment variable changes, and _Lock guards both that
 * value and the line cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Console.Shared
{
    /// <summary>
    /// Settings files in INI syntax with the macros $SUPPORTDIR, $SYSTEMDIR and $EXECUTEDIR.
    /// A file argument that is null or "" means $SUPPORTDIR\AutomationPanel.ini; a null or ""
    /// section means the keys before the first [section]; a null or "" key only expands the default.
    /// </summary>
    public static class INI
    {
        private const string DEFAULT_FILE = "AutomationPanel.ini";
        /// <summary>
        /// Any match other than SUPPORTDIR, including EXECUTEDIR, expands to SystemDir in Expand.
        /// </summary>
        private static readonly Regex _Macros = new Regex(@"\$(SUPPORTDIR|SYSTEMDIR|EXECUTEDIR)", RegexOptions.IgnoreCase);
        private static readonly Dictionary<string, KeyValuePair<DateTime, string[]>> _Cache = new Dictionary<string, KeyValuePair<DateTime, string[]>>(StringComparer.Ordinal);
        private static readonly object _Lock = new object();
        private static string _SupportDirEnv;
        private static string _SupportDir;

        /// <summary> $SYSTEMDIR (= $EXECUTEDIR): the folder of the AutomationPanel assembly (its origin when shadow-copied). </summary>
        public static string SystemDir
        {
            get
            {
                Uri codeBase;
                bool local = Uri.TryCreate(typeof(INI).Assembly.CodeBase, UriKind.Absolute, out codeBase) && codeBase.IsFile;
                return Path.GetDirectoryName(local ? codeBase.LocalPath : typeof(INI).Assembly.Location);
            }
        }

        /// <summary> $SUPPORTDIR: env SUPPORTDIR, else SupportDir in $SYSTEMDIR\Config.ini, else $SYSTEMDIR. </summary>
        public static string SupportDir
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("SUPPORTDIR") ?? "";
                lock (_Lock)
                {
                    // The cached value counts only while the environment variable still has the
                    // value it was computed from; an unset variable is stored as "".
                    if (_SupportDir != null && env == _SupportDirEnv)
                        return _SupportDir;
                }
                string dir = env;
                if (dir.Length == 0)
                {
                    // Only a key before any section in Config.ini is read. $SYSTEMDIR and
                    // $EXECUTEDIR are expanded there but $SUPPORTDIR is not, since expanding it
                    // would call this getter again before any value is cached. A relative value is
                    // taken under SystemDir, while a rooted one replaces it.
                    string cfg = Lookup(Path.Combine(SystemDir, "Config.ini"), null, "SupportDir");
                    if (!string.IsNullOrEmpty(cfg))
                        dir = Path.Combine(SystemDir, ToNative(ExpandSystem(cfg)));
                }
                // A non-empty value becomes a full path with its trailing separator trimmed, e.g.
                // C:\Data\ becomes C:\Data; a relative environment value is resolved against the
                // current directory.
                dir = dir.Length == 0 ? SystemDir : Path.GetFullPath(ToNative(dir)).TrimEnd(Path.DirectorySeparatorChar);
                lock (_Lock)
                {
                    _SupportDirEnv = env;
                    _SupportDir = dir;
                }
                return dir;
            }
        }

        public static string Read(string key, string defaultValue, string file)
        {
            // Only keys before the first section header are searched, and the default is
            // macro-expanded just like a found value.
            string value = string.IsNullOrEmpty(key) ? null : Lookup(FileToPath(file), null, key);
            return Expand(value ?? defaultValue);
        }

        public static bool ReadBOOL(string key, bool defaultValue, string file = "")
        {
            // Accepts true/yes/on and false/no/off in any case, or an integer where nonzero means
            // true: "Yes " gives true, "2" true, "0" false, and "maybe" or a missing key gives the
            // default.
            string value = (Read(key, null, file) ?? "").Trim().ToLowerInvariant();
            if (value == "true" || value == "yes" || value == "on")
                return true;
            if (value == "false" || value == "no" || value == "off")
                return false;
            int i;
            return int.TryParse(value, out i) ? i != 0 : defaultValue;
        }

        public static void INIRead(string section, string key, string defaultValue, StringBuilder sb, int size, string file)
        {
            string value = string.IsNullOrEmpty(key) ? null : Lookup(FileToPath(file), section, key);
            value = Expand(value ?? defaultValue) ?? "";
            // A positive size keeps at most size-1 characters, e.g. size 8 and a 10-character
            // value keep 7; zero or less keeps the whole value.
            if (size > 0 && value.Length > size - 1)
                value = value.Substring(0, size - 1);
            sb.Clear();
            sb.Append(value);
        }

        public static void INIReadLong(string section, string key, int defaultValue, ref int value, string file)
        {
            string s = string.IsNullOrEmpty(key) ? null : Lookup(FileToPath(file), section, key);
            int i;
            // The raw value is trimmed but not macro-expanded: " 42 " gives 42, while "4.2", an
            // overflowing number or a missing key gives the default.
            value = (s != null && int.TryParse(s.Trim(), out i)) ? i : defaultValue;
        }

        /// <summary> Sets key=value in the section (created when missing); a null value removes the key. </summary>
        public static void Write(string section, string key, string value, string file)
        {
            if (string.IsNullOrEmpty(key))
                return;
            string path = FileToPath(file);
            lock (_Lock)
            {
                List<string> lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
                // For the top-level section, found starts true and the first header ends the scan.
                // For a named section, found turns true at its header and the next header ends the
                // scan, leaving i on that header.
                bool inSection = string.IsNullOrEmpty(section), found = inSection;
                int insertAt = -1, i = 0;
                for (; i < lines.Count; i++)
                {
                    string name = SectionName(lines[i]);
                    if (name != null)
                    {
                        if (inSection)
                            break;
                        inSection = found = name.Equals(section, StringComparison.OrdinalIgnoreCase);
                        insertAt = i + 1;
                        continue;
                    }
                    if (!inSection)
                        continue;
                    string k, v;
                    if (SplitLine(lines[i], out k, out v))
                    {
                        if (k.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first matching key is changed. A null value deletes the
                            // line; a new value is written as k=value without the old spacing or
                            // quotes, e.g. ` Port = "80"` set to 81 becomes Port=81.
                            if (value == null)
                                lines.RemoveAt(i);
                            else
                                lines[i] = k + "=" + value;
                            Save(path, lines);
                            return;
                        }
                        // insertAt follows the section's last key line, so a new key lands after
                        // the existing keys rather than after trailing comments or blank lines.
                        insertAt = i + 1;
                    }
                }
                // Removing a key that is absent leaves the file unwritten.
                if (value == null)
                    return;
                if (!found)
                {
                    // A missing section is appended at the end of the file, with the key placed
                    // below it.
                    lines.Add("[" + section + "]");
                    insertAt = lines.Count;
                }
                else if (insertAt < 0)
                {
                    // Only the top-level section gets here without key lines: the key goes before
                    // the first header, or at the end of a file with no headers, e.g. a file
                    // holding only [A] gets the key at index 0.
                    insertAt = i;
                }
                lines.Insert(insertAt, key + "=" + value);
                Save(path, lines);
            }
        }

        /// <summary> Turns an absolute path under $SUPPORTDIR or $SYSTEMDIR back into a macro path. </summary>
        public static string ReplacePathWithMacros(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string support = SupportDir, system = SystemDir;
            // The longer directory is tried first, so with SystemDir C:\App and SupportDir
            // C:\App\Support, the path C:\App\Support\x.ini becomes $SUPPORTDIR\x.ini and not
            // $SYSTEMDIR\Support\x.ini.
            string[,] dirs = support.Length >= system.Length
                ? new string[,] { { "$SUPPORTDIR", support }, { "$SYSTEMDIR", system } }
                : new string[,] { { "$SYSTEMDIR", system }, { "$SUPPORTDIR", support } };
            for (int i = 0; i < 2; i++)
            {
                string dir = dirs[i, 1];
                // The match must end at a separator or at the end of the path, so C:\AppData\x
                // does not match C:\App.
                if (path.StartsWith(dir, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == dir.Length || path[dir.Length] == '\\' || path[dir.Length] == '/'))
                    return dirs[i, 0] + path.Substring(dir.Length);
            }
            return path;
        }

        /// <summary> A relative path names a file in $SYSTEMDIR\Art when it exists there. </summary>
        public static string ResolveArtPath(string path)
        {
            path = Expand(path);
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(ToNative(path)))
                return string.IsNullOrEmpty(path) ? path : ToNative(path); // GDI+ opens it: MONO_IOMAP does not reach there
            string art = Path.Combine(SystemDir, "Art", ToNative(path));
            return File.Exists(art) ? art : ToNative(path);
        }

        public static bool IsSolutionWinBC()
        {
            return SolutionTypeIs("WinBC");
        }

        public static bool IsSolutionCAS()
        {
            return SolutionTypeIs("CAS");
        }

        public static bool IsSolutionPackOrModule()
        {
            return SolutionTypeIs("Pack") || SolutionTypeIs("Module");
        }

        private static bool SolutionTypeIs(string type)
        {
            // SolutionType is read from the top-level section of the default file, trimmed and
            // compared ignoring case; a missing key reads as "" and matches no type.
            return type.Equals((Read("SolutionType", "", "") ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string Expand(string s)
        {
            if (string.IsNullOrEmpty(s) || s.IndexOf('$') < 0)
                return s;
            return _Macros.Replace(s, m => m.Groups[1].Value.Equals("SUPPORTDIR", StringComparison.OrdinalIgnoreCase) ? SupportDir : SystemDir);
        }

        private static string ExpandSystem(string s)
        {
            // Each '$' in the directory is doubled because '$' starts a substitution in a Regex
            // replacement string.
            return Regex.Replace(s, @"\$(SYSTEMDIR|EXECUTEDIR)", SystemDir.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        private static string ToNative(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string FileToPath(string file)
        {
            if (string.IsNullOrEmpty(file))
                return Path.Combine(SupportDir, DEFAULT_FILE);
            string path = ToNative(Expand(file));
            return Path.IsPathRooted(path) ? path : Path.Combine(SupportDir, path);
        }

        private static string SectionName(string line)
        {
            string t = line.Trim();
            return (t.Length >= 2 && t[0] == '[' && t[t.Length - 1] == ']') ? t.Substring(1, t.Length - 2).Trim() : null;
        }

        private static bool SplitLine(string line, out string key, out string value)
        {
            key = value = null;
            string t = line.Trim();
            int eq = t.IndexOf('=');
            // Lines that start with ';' or '#', and lines with no '=' or with '=' first, hold no
            // key. Only the first '=' splits, so a=b=c gives key a and value b=c; quotes are
            // stripped only when both ends have one.
            if (t.Length == 0 || t[0] == ';' || t[0] == '#' || eq <= 0)
                return false;
            key = t.Substring(0, eq).Trim();
            value = t.Substring(eq + 1).Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                value = value.Substring(1, value.Length - 2);
            return true;
        }

        /// <summary> The raw value of the key in the section of the file, or null. </summary>
        private static string Lookup(string path, string section, string key)
        {
            bool inSection = string.IsNullOrEmpty(section);
            foreach (string line in Lines(path))
            {
                string name = SectionName(line);
                if (name != null)
                {
                    // For the top-level section, the first header ends the search. For a named
                    // section scanning goes on, so a section repeated later in the file is
                    // searched too, and the first match wins.
                    if (string.IsNullOrEmpty(section))
                        return null;
                    inSection = name.Equals(section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                string k, v;
                if (inSection && SplitLine(line, out k, out v) && k.Equals(key, StringComparison.OrdinalIgnoreCase))
                    return v;
            }
            return null;
        }

        private static string[] Lines(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return new string[0];
                DateTime stamp = File.GetLastWriteTimeUtc(path);
                lock (_Lock)
                {
                    KeyValuePair<DateTime, string[]> entry;
                    // Cached lines are reused only while the file's last write time is unchanged;
                    // the array is shared, so callers must only read it.
                    if (_Cache.TryGetValue(path, out entry) && entry.Key == stamp)
                        return entry.Value;
                    string[] lines = File.ReadAllLines(path);
                    _Cache[path] = new KeyValuePair<DateTime, string[]>(stamp, lines);
                    return lines;
                }
            }
            catch (IOException)
            {
                // A missing or unreadable file reads as empty, so every lookup falls back to its
                // default.
                return new string[0];
            }
            catch (UnauthorizedAccessException)
            {
                return new string[0];
            }
        }

        private static void Save(string path, List<string> lines)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllLines(path, lines.ToArray());
            // Save relies on its caller holding _Lock, as Write does, for this cache update;
            // dropping the entry makes the next read reload the file.
            _Cache.Remove(path);
        }
    }
}
