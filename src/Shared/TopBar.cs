/*
 * Defines the items that can be placed on a top bar and how each is saved to and loaded from XML.
 * Create builds an item from the short type name that GetName returns. Each ReadWrite calls its
 * base first, so the module attribute is handled before the item's own child elements. An
 * Indicator binds its Name to a realtime value and renders label, value and units as HTML in a
 * BarStaticItem. A Ticker scrolls the same text sideways one character per Tick; CreateStaticItem
 * must run before its CreateRealtimeValue, which reads the static item's font.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraBars;
using Console.Shared;

namespace Console.Shared
{
    public class TopBar
    {
        public TopBar()
        {
        }

        public class BaseBarItem
        {
            private string _Module = "";
            
            public BaseBarItem()
            {
            }

            /// <summary>
            /// Read is true to load from the node and false to save into it. On read, a missing
            /// "module" attribute resets the module to empty. On write, the attribute is added only
            /// when a module is set, so an empty module leaves the node without it.
            /// </summary>
            public virtual void ReadWrite(bool Read, System.Xml.XmlNode node)
            {
                if (Read)
                {
                    XmlNode Module = node.Attributes.GetNamedItem("module");
                    if (Module != null)
                        _Module = Module.Value;
                    else
                        _Module = "";
                }
                else
                {
                    if (!String.IsNullOrEmpty(_Module) && node != null)
                    {
                        XmlAttribute attr = node.OwnerDocument.CreateAttribute("module");
                        attr.Value = _Module;
                        node.Attributes.SetNamedItem(attr);
                    }
                }
            }

            /// <summary>
            /// The match is exact and case-sensitive, so any other name, such as "ticker", returns
            /// null and the caller must check for it.
            /// </summary>
            public static BaseBarItem Create(string Name)
            {
                BaseBarItem bbi = null;

                if ("MailMsg" == Name) bbi = new MailMsg();
                else if ("Indicator" == Name) bbi = new Indicator();
                else if ("Ticker" == Name) bbi = new Ticker();

                return bbi;
            }

            /// <summary>
            /// Gives the bare type name, for example "Ticker" for a Ticker instance, which is the
            /// same string Create accepts.
            /// </summary>
            public static string GetName(object Item)
            {
                string typeName = Item.GetType().Name;
                int dot = typeName.LastIndexOf('.');
                if (dot >= 0) typeName = typeName.Substring(dot + 1);
                return typeName;
            }

            /// <summary>
            /// Kept out of property grids, so the module can only be set through code or the XML
            /// attribute.
            /// </summary>
            [Browsable(false)]
            public string ModuleName
            {
                get
                {
                    return _Module;
                }
                set
                {
                    _Module = value;
                }
            }
        }

        [DisplayNameLocalized(typeof(Resources), "MailslotMessage")]
        public class MailMsg : BaseBarItem, IXmlNodeSerialize
        {
            [DisplayNameLocalized(typeof(Resources), "Text")]
            public string Text
            {
                get;
                set;
            }

            [Editor(typeof(MessageEditor), typeof(UITypeEditor))]
            [DisplayNameLocalized(typeof(Resources), "Message")]
            public string Message
            {
                get;
                set;
            }

            [DisplayNameLocalized(typeof(Resources), "ToolTip")]
            public string ToolTip
            {
                get;
                set;
            }

            [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
            [DisplayNameLocalized(typeof(Resources), "Image")]
            public string Image
            {
                get;
                set;
            }

            /// <summary>
            /// Starting from empty strings keeps ToString and the XML writer from seeing null
            /// properties.
            /// </summary>
            public MailMsg()
            {
                Text = "";
                Message = "";
                ToolTip = "";
                Image = "";
            }

            /// <summary>
            /// Each of the four child elements falls back to an empty string when it is absent on
            /// read.
            /// </summary>
            public override void ReadWrite(bool Read, XmlNode node)
            {
                base.ReadWrite(Read, node);
                Xml.ReadWritePropertyElement<string>(Read, node, this, "Text", "");
                Xml.ReadWritePropertyElement<string>(Read, node, this, "Message", "");
                Xml.ReadWritePropertyElement<string>(Read, node, this, "ToolTip", "");
                Xml.ReadWritePropertyElement<string>(Read, node, this, "Image", "");
            }

            public override string ToString()
            {
                if (String.IsNullOrEmpty(Text))
                    return Resources.MailslotMessage;
                else
                    return String.Format("{0}: {1}", Resources.MailslotMessage, Text);
            }
        }

        [DisplayNameLocalized(typeof(Resources), "Ticker")]
        public class Ticker : Indicator
        {
            [DisplayNameLocalized(typeof(Resources), "Width")]
            public int Width
            {
                get;
                set;
            }

            /// <summary>
            /// The number of space characters that fill Width pixels in the item's font, computed
            /// in CreateRealtimeValue.
            /// </summary>
            private int _NumSpaces;
            /// <summary>
            /// The scroll offset, advanced by Tick and wrapped in GetValue.
            /// </summary>
            private int _Tick;
            /// <summary>
            /// Name with channel values substituted, shown instead of a realtime value when no
            /// value could be created.
            /// </summary>
            private string expandedName;

            public Ticker()
            {
                // Matches the default of 100 used when the Width element is missing on read.
                Width = 100;
                _NumSpaces = 0;
                _Tick = 0;
                expandedName = "";
            }

            public override void ReadWrite(bool Read, XmlNode node)
            {
                base.ReadWrite(Read, node);
                Xml.ReadWritePropertyElement<int>(Read, node, this, "Width", 100);
            }

            public override string ToString()
            {
                if (String.IsNullOrEmpty(Name))
                    return Resources.Ticker;
                else
                    return String.Format("{0}: {1}", Resources.Ticker, Name);
            }

            /// <summary>
            /// Without a realtime value, Name is treated as text whose channel references are
            /// filled in again on every update.
            /// </summary>
            public override void OnUpdateData()
            {
                if (rtv != null)
                    base.OnUpdateData();
                else
                    expandedName = RDB.ReplaceChannelValues(Name);
            }


            /// <summary>
            /// The text slides in from the right and scrolls left. With _NumSpaces 3 and value
            /// "abc", tick 0 gives "   abc", tick 3 gives "abc", tick 5 gives "c", and tick 6 wraps
            /// back to 0. An empty value with no spaces returns an empty string.
            /// </summary>
            public override string GetValue()
            {
                string value = (rtv == null ? expandedName : rtv.Value);

                // One cycle is the leading spaces plus the whole text, so the offset restarts once
                // the last character has scrolled out.
                if (_Tick >= _NumSpaces + value.Length)
                    _Tick = 0;

                if (_Tick <= _NumSpaces)
                {
                    for (int i = 0; i < _NumSpaces - _Tick; i++)
                        value = " " + value;
                }
                else
                    value = value.Substring(_Tick - _NumSpaces);

                return value;
            }

            /// <summary>
            /// The width of one space is taken as the width of " a" minus that of "a". For example,
            /// with Width 100 and a 4-pixel space, _NumSpaces is 25. This returns true even when no
            /// realtime value was created, because GetValue then falls back to expandedName.
            /// </summary>
            public override bool CreateRealtimeValue()
            {
                DevExpress.Utils.Drawing.GraphicsInfo gi = new DevExpress.Utils.Drawing.GraphicsInfo();
                gi.AddGraphics(null);
                SizeF sizeA = DevExpress.XtraBars.Painters.PaintHelper.CalcTextSize(gi.Cache, " a", bsi.Font, 1000,
                    StringFormat.GenericDefault);
                SizeF sizeb = DevExpress.XtraBars.Painters.PaintHelper.CalcTextSize(gi.Cache, "a", bsi.Font, 1000,
                    StringFormat.GenericDefault);
                int spaceSize = (int)(sizeA.Width - sizeb.Width);
                _NumSpaces = Width / spaceSize;
                base.CreateRealtimeValue();
                return true;
            }

            /// <summary>
            /// Turns off auto-size and uses character trimming, so scrolled text is cut at the
            /// item's edge and the item keeps its set width.
            /// </summary>
            public override void CreateStaticItem(BarManager barManager1)
            {
                base.CreateStaticItem(barManager1);
                bsi.TextAlignment = StringAlignment.Near;
                bsi.ItemAppearance.Normal.Options.UseTextOptions = true;
                bsi.ItemAppearance.Normal.TextOptions.Trimming = DevExpress.Utils.Trimming.Character;
                bsi.ItemAppearance.Normal.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                bsi.Appearance.GetTextOptions().WordWrap = DevExpress.Utils.WordWrap.Wrap;
                bsi.AutoSize = BarStaticItemSize.None;
                bsi.Width = Width;
            }

            /// <summary>
            /// Each call moves the text one character; the next GetValue applies it.
            /// </summary>
            public override void Tick()
            {
                _Tick++;
            }
        }

        [DisplayNameLocalized(typeof(Resources), "Indicator")]
        public class Indicator : BaseBarItem, IXmlNodeSerialize
        {
            /// <summary>
            /// Null when Name did not resolve to a realtime value, which is why every method here
            /// checks it first.
            /// </summary>
            protected RealtimeValue rtv;
            /// <summary>
            /// Set only by CreateStaticItem.
            /// </summary>
            public BarStaticItem bsi = null;

            [Editor(typeof(ChannelEditor), typeof(UITypeEditor))]
            [DisplayNameLocalized(typeof(Resources), "Name")]
            public string Name
            {
                get;
                set;
            }

            public Indicator()
            {
                Name = "";
            }

            public override void ReadWrite(bool Read, XmlNode node)
            {
                base.ReadWrite(Read, node);
                Xml.ReadWritePropertyElement<string>(Read, node, this, "Name", "");
            }

            public override string ToString()
            {
                if (String.IsNullOrEmpty(Name))
                    return Resources.Indicator;
                else
                    return String.Format("{0}: {1}", Resources.Indicator, Name);
            }

            /// <summary>
            /// Returns HTML markup for a static item that allows HTML text. The label is in bold,
            /// the value and units are on a second line, and an unresolved name is shown as
            /// ***Name*** over dashes.
            /// </summary>
            public virtual string GetValue()
            {
                if (rtv == null)
                    return "<b>***" + Name + "***<br>----";

                string Value = "<b>" + rtv.Label + "<br>";

                if (rtv.IsString == false)
                {
                    bool color = false;
                    // The value is coloured only for numeric values with active limits: yellow in
                    // the warning band, red in the critical band, and green otherwise.
                    if (rtv.LimitsActive)
                    {
                        float status = 0;
                        rtv.GetFieldValue(RealtimeValue.RTField.LimitStatus, ref status, false);
                        if (status >= (float)RealtimeValue.LimitStatus.BROKEN_WARNING_LO &&
                                status <= (float)RealtimeValue.LimitStatus.BROKEN_WARNING_HI)
                            Value += "<color=yellow>";
                        else if (status >= (float)RealtimeValue.LimitStatus.BROKEN_CRITICAL_LO &&
                                status <= (float)RealtimeValue.LimitStatus.BROKEN_CRITICAL_HI)
                            Value += "<color=red>";
                        else
                            Value += "<color=green>";
                        color = true;
                    }
                    Value += rtv.Value;
                    if (color)
                        Value += "</color>";
                }
                else
                    Value += rtv.Value;
                // Units are appended for string values as well.
                Value += " " + rtv.Units;

                return Value;
            }

            public virtual bool CreateRealtimeValue()
            {
                // Returns false when no realtime value exists for Name, leaving rtv null.
                rtv = Console.Shared.RealtimeValue.Create(Name);

                return (rtv != null);
            }

            /// <summary>
            /// Builds a new item each call and replaces the field, so the field always refers to
            /// the latest item created.
            /// </summary>
            virtual public void CreateStaticItem(BarManager barManager1)
            {
                // This local shadows the field until the assignment at the end.
                BarStaticItem bsi = new BarStaticItem();

                bsi.Id = barManager1.GetNewItemId();
                bsi.Caption = Name + "<br>";
                bsi.Border = DevExpress.XtraEditors.Controls.BorderStyles.Default;
                bsi.TextAlignment = StringAlignment.Center;
                bsi.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;

                bsi.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
                bsi.Appearance.GetTextOptions().HAlignment = DevExpress.Utils.HorzAlignment.Center;
                bsi.Border = DevExpress.XtraEditors.Controls.BorderStyles.Simple;

                this.bsi = bsi;
            }

            virtual public void Tick()
            {
            }

            /// <summary>
            /// Refreshes the bound value; with no value this does nothing.
            /// </summary>
            virtual public void OnUpdateData()
            {
                if (rtv != null)
                    rtv.OnUpdateData();
            }

            /// <summary>
            /// Passes the label field through to the realtime value; it does nothing when none is
            /// bound.
            /// </summary>
            public void UpdateLabel(string toLabelField)
            {
                if(rtv!=null)
                    rtv.UpdateLabel(toLabelField);
            }

            /// <summary>
            /// Passes the unit system through to the realtime value; it does nothing when none is
            /// bound.
            /// </summary>
            public void UpdateUnits(int toUnitSystem)
            {
                if (rtv != null)
                    rtv.UpdateUnits(toUnitSystem);
            }
        }
    }
}
