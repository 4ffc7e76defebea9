/*
 * Gives every panel the common properties that the property manager shows: display name, group,
 * visibility, location, size and automation ID. Several of these are forwarded to the hosting
 * ParentForm when one exists, and PropertyChanged is raised after most changes. OnMessage,
 * OnUpdateData, OnUpdateUI and Actions are empty or null defaults that derived panels override.
 * ReadWrite copies properties to and from XML child elements by reflection. It handles APID from
 * this class and every [ConsoleBrowsable] property declared in a derived type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Console.Shared
{
    /// <summary>
    /// Base of every console panel (the user controls of AutomationPanel.Panels*.dll) that a layout hosts in a ChildForm.
    /// </summary>
    public class ConsolePanelBase : XtraUserControl, IConsolePanel, IAutomationSupport, IXmlNodeSerialize, INotifyPropertyChanged
    {
        private string _DisplayName = "";
        private bool _Selected;
        private bool _ParentVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name given, e.g. "DisplayName". With no subscriber it
        /// does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        [
        ConsoleBrowsable(true, false),
        CategoryLocalized(typeof(Resources), "CATEGORY_APPEARANCE"),
        DisplayNameLocalized(typeof(Resources), "DisplayName"),
        DescriptionLocalized(typeof(Resources), "DisplayNameDesc")
        ]
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                // The property keeps the untranslated text, while the window caption shows its
                // translation.
                _DisplayName = value ?? "";
                if (ParentForm != null)
                    ParentForm.Text = Translate.TranslateString(_DisplayName);
                IsDirty = true;
                NotifyPropertyChanged("DisplayName");
            }
        }

        [
        ConsoleBrowsable(true, false),
        CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
        DisplayNameLocalized(typeof(Resources), "PanelGroupID"),
        DescriptionLocalized(typeof(Resources), "PanelGroupIDDesc")
        ]
        public string GroupID { get; set; } = "";

        [
        ConsoleBrowsable(true, false),
        CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
        DisplayNameLocalized(typeof(Resources), "PanelParentVisible"),
        DescriptionLocalized(typeof(Resources), "PanelParentVisibleDesc"),
        AutomationEnabled
        ]
        public bool ParentVisible
        {
            get { return _ParentVisible; }
            set
            {
                // The value is kept even with no hosting window, but it only takes effect on a
                // ParentForm that exists at the time of the set.
                _ParentVisible = value;
                if (ParentForm != null)
                    ParentForm.Visible = value; // the hosting window (LayoutForm.ShowInvisiblePanels shows it again)
            }
        }

        [
        ConsoleBrowsable(true, false),
        CategoryLocalized(typeof(Resources), "CATEGORY_LAYOUT"),
        DisplayNameLocalized(typeof(Resources), "PanelLocation"),
        DescriptionLocalized(typeof(Resources), "PanelLocation_Desc"),
        AutomationEnabled
        ]
        public Point PanelLocation
        {
            // While hosted, the window's position is reported, not the control's position inside
            // it.
            get { return ParentForm != null ? ParentForm.Location : Location; }
            set
            {
                // Zero is allowed and negatives throw: (0, 5) passes, (-1, 5) throws
                // ArgumentException.
                if (value.X < 0 || value.Y < 0)
                    throw new ArgumentException(Resources.PanelLocation_Validation);
                if (ParentForm != null)
                    ParentForm.Location = value;
                NotifyPropertyChanged("PanelLocation");
            }
        }

        [
        ConsoleBrowsable(true, false),
        CategoryLocalized(typeof(Resources), "CATEGORY_LAYOUT"),
        DisplayNameLocalized(typeof(Resources), "PanelSize"),
        DescriptionLocalized(typeof(Resources), "PanelSize_Desc"),
        AutomationEnabled
        ]
        public Size PanelSize
        {
            get { return ParentForm != null ? ParentForm.Size : Size; }
            set
            {
                // A width or height of 0 or less throws. The message depends on whether the
                // hosting window draws a border.
                if (value.Width <= 0 || value.Height <= 0)
                {
                    bool border = ParentForm != null && ParentForm.FormBorderStyle != FormBorderStyle.None;
                    throw new ArgumentException(border ? Resources.PanelSize_Validation_HasBorder : Resources.PanelSize_Validation_NoBorder);
                }
                // Without a hosting window, the control itself is resized.
                if (ParentForm != null)
                    ParentForm.Size = value;
                else
                    Size = value;
                NotifyPropertyChanged("PanelSize");
            }
        }

        [
        ConsoleBrowsable(true, false),
        DisplayNameLocalized(typeof(Resources), "APID"),
        DescriptionLocalized(typeof(Resources), "APID_DESC")
        ]
        public string APID { get; set; } = "";

        [Browsable(false)]
        public IAutomationSupport AutomationParent { get; set; }

        /// <summary>Design-mode selection; the hosting window redraws its border (and its frame, where ChildForm.NCPaint marks the selection).</summary>
        [Browsable(false)]
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                // Invalidate repaints the client area. Only a ChildForm host also repaints its
                // non-client frame, where the selection is marked.
                ParentForm?.Invalidate();
                (ParentForm as ChildForm)?.ForceRedrawFrame();
            }
        }

        /// <summary>True when the panel has a selection that its context menu acts on.</summary>
        [Browsable(false)]
        public virtual bool HasSelection
        {
            // By default the panel as a whole counts as the selection. A panel with items of its
            // own can override this.
            get { return Selected; }
        }

        /// <summary>True while the panel edits something itself (the layout then shows no context menu).</summary>
        public virtual bool PanelInEditMode()
        {
            return false;
        }

        [Browsable(false)]
        public virtual bool ReadOnly { get; set; }

        [Browsable(false)]
        public virtual bool IsDirty { get; set; }

        [Browsable(false)]
        public virtual int CircuitIndex { get; set; }

        [Browsable(false)]
        public virtual PopupMenu Actions
        {
            get { return null; }
        }

        public virtual void OnMessage(string Message)
        {
        }

        public virtual void OnUpdateData()
        {
        }

        public virtual void OnUpdateUI()
        {
        }

        /// <summary>
        /// Reads or writes the panel's own properties (the [ConsoleBrowsable] ones of its type, and its APID)
        /// as child elements of the panel's Properties node; the layout stores the others.
        /// </summary>
        public virtual void ReadWrite(bool Read, XmlNode node)
        {
            // GetProperties returns the public instance properties, including inherited ones.
            // Reading looks elements up by name, so the order in which they are written does not
            // matter.
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                // Both directions need a getter and a setter. Indexers cannot be addressed by a
                // single element name.
                if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0)
                    continue;
                // Among the properties declared here, only APID is stored; the layout keeps the
                // others. Derived properties need [ConsoleBrowsable]. For example,
                // TilePanel.ChannelNames is written, but IsDirty is not.
                if (pi.DeclaringType == typeof(ConsolePanelBase) ? pi.Name != "APID" : pi.GetCustomAttribute<ConsoleBrowsableAttribute>() == null)
                    continue;
                // Invariant-culture conversion keeps a Point or Size text identical across machine
                // locales.
                TypeConverter tc = TypeDescriptor.GetConverter(pi.PropertyType);
                if (Read)
                {
                    XmlNode child = node.SelectSingleNode(pi.Name);
                    // A missing element leaves the current value in place. Values go through the
                    // setters, so side effects run: ChannelNames rebuilds the tiles and sets
                    // IsDirty.
                    if (child != null)
                        pi.SetValue(this, tc.ConvertFromInvariantString(child.InnerText));
                }
                else
                {
                    Xml.WriteChildElement<string>(node, pi.Name, tc.ConvertToInvariantString(pi.GetValue(this)));
                }
            }
        }
    }
}
