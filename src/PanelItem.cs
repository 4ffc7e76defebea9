/*
 * Describes one entry in the panel list, built either from a panel class or from a panel or
 * toolbar file, with a display name, an image path and a type string. The static helpers turn a
 * stored type string back into a Type. GetPanelType retries chart panels under a rewritten
 * assembly name and maps a few other panel types onto the tile panel, whose type name it looks up
 * once and caches in a static field. GetPanelTypeInfo uses it to read the display name and the
 * attribute-based instance rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Reflection;
using Console.Shared;

namespace Console
{
	/// <summary>
	/// Container class for listed panels.
	/// </summary>
	public class PanelItem
	{
        public PanelItem(Type t)
        {
            // Type stores the assembly-qualified name, which GetPanelType can resolve later; it
            // also becomes the display name when TypeHelper returns null or empty.
            this.Type = t.AssemblyQualifiedName;
            this.ShortName = t.UnderlyingSystemType.Name;
            this.DisplayName = TypeHelper.GetDisplayName(t);
            if (null == this.DisplayName || 0 == this.DisplayName.Length)
                this.DisplayName = Type;

            // The image path is looked up through INI.Read from the class's short name under
            // $SYSTEMDIR\Art.
            this.ImageLocation = INI.Read(null, @"$SYSTEMDIR\Art\" + ShortName + ".png", "");
            this.TypePanel = t;
            this.DisplayPath = "";
        }

		public PanelItem(string FilePath)
		{
            // For file entries, Type holds the file path itself, not a type name.
            this.Type = FilePath;

            string Ext = Path.GetExtension(FilePath);
            if (Ext.Equals(".toolbar", StringComparison.InvariantCultureIgnoreCase))
            {
                this.DisplayName = String.Format(Resources.ToolbarFile_DisplayName, Path.GetFileNameWithoutExtension(FilePath));   
            }
            else
            {
                this.DisplayName = Path.GetFileNameWithoutExtension(FilePath);
            }   
                            
            // The image is a PNG beside the file with the same base name; only .panel files fall
            // back to the template image when it does not exist, and other files keep the
            // unchecked path.
            this.ImageLocation = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath) + ".png");
            if (!File.Exists(this.ImageLocation) && 0 == string.Compare(Ext, ".panel", true))
                this.ImageLocation = INI.Read(null, @"$SYSTEMDIR\Art\TemplatePanel.png", "");
            this.DisplayPath = "";
		}

		public override string ToString()
		{
			return this.DisplayName;
		}

		public string				Type { get; set; }
		public string				DisplayName { get; set; }
		public string				DisplayPath { get; set; }
		public bool					SingleInstance { get; set; }
		public Bitmap				Image { get; set; }
		public string				ShortName { get; set; }
		public string				ImageLocation { get; set; }
        public Type                 TypePanel;
        public int                  SelectedIndex = -1;

        static string typeTilePanel = null;

        /// <summary>
        /// Returns null when none of the rules below can resolve the name.
        /// </summary>
        public static Type GetPanelType(string PanelType)
        {
            Type t = System.Type.GetType(PanelType);
            if (null == t)
            {
                bool isChart = false;
                string[] chartTypes = new string[] {
                    "Console.ChartPanel,",
                    "Console.StatisticalBoxPlotPanel,",
                    "Console.SimpleChartPanel,",
                    "Console.SimpleBarPanel,",
                };
                foreach (string c in chartTypes)
                {
                    isChart = PanelType.StartsWith(c);
                    if (isChart)
                    {
                        // Rewrites every occurrence, so "Console.ChartPanel,
                        // AutomationPanel.Panels, Version=..." becomes "Console.ChartPanel,
                        // AutomationPanel.Panels.Chart, Version=...".
                        t = System.Type.GetType(PanelType.Replace("AutomationPanel.Panels", "AutomationPanel.Panels.Chart"));
                        break;
                    }
                }
                if(!isChart)
                {
                    // The tile panel's type name is searched for in AutomationPanel.Panels.dll
                    // beside the executing assembly; if none is found, the field stays empty and
                    // the search repeats on the next call.
                    if (string.IsNullOrEmpty(typeTilePanel))
                    {
                        List<PanelItem> _arrayPanels = new List<PanelItem>();
                        string dirExeFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        string filePath = Path.Combine(dirExeFile, "AutomationPanel.Panels.dll");
                        PanelSelect.LoadAssemblyPanels(filePath, null, ref _arrayPanels);

                        foreach (PanelItem pi in _arrayPanels)
                        {
                            // There is no break, so the last matching entry is the one cached.
                            if (pi.Type.StartsWith("Console.Panels.TilePanel, AutomationPanel.Panels,"))
                            {
                                typeTilePanel = pi.Type;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(typeTilePanel))
                    {
                        string[] knownPanelTypes = new string[] {
                        "Console.Panels.ButtonPanel, AutomationPanel.Panels, Version=",
                        "Console.Panels.IndicatorPanel, AutomationPanel.Panels, Version=",
                        "Console.Panels.ChannelTablePanel, AutomationPanel.Panels, Version=",                        
                        };

                        foreach (string c in knownPanelTypes)
                        {
                            // Button, indicator and channel table panels from that assembly
                            // resolve to the tile panel type for any version.
                            if (PanelType.StartsWith(c))
                            {
                                t = System.Type.GetType(typeTilePanel);
                                break;
                            }
                        }
                    }
                }
            }
            return t;
        }
        public static bool GetPanelTypeInfo(string PanelType, ref Type t, ref string PanelName, ref bool SingleInstance, ref int LayoutInstanceLimit)
        {
            SingleInstance = false;

            t = GetPanelType(PanelType);
            if (null == t)
            {
                // On failure the name is the trimmed text before the first comma, so
                // "Foo.BarPanel, Asm" gives "Foo.BarPanel", and the method returns false with t
                // null.
                int iPos = PanelType.IndexOf(',');
                if (iPos > 0)
                    PanelName = PanelType.Substring(0, iPos).Trim();
                else
                    PanelName = PanelType;
                return false;
            }

            PanelName = TypeHelper.GetDisplayName(t);

            SingleInstanceAttribute singleAttr = t.GetCustomAttribute<SingleInstanceAttribute>();
            if (null != singleAttr)
                SingleInstance = singleAttr.SingleInstance;

            // LayoutInstanceLimit is assigned only when the attribute is present; otherwise the
            // caller's value passes through unchanged.
            LayoutInstanceLimitAttribute limitAttr = t.GetCustomAttribute<LayoutInstanceLimitAttribute>();
            if (null != limitAttr)
                LayoutInstanceLimit = limitAttr.MaxCount;

            return true;
        }
    }
}
