/*
 * Keeps a registry, keyed by dotted ID strings, of object properties marked with
 * AutomationEnabledAttribute, so they can be read and written by name from outside; it also
 * records property edits made in a tree list so they can be undone or redone. AutomatedProperties
 * owns the shared map and locks it in its public members that touch it. Add registers an object
 * through AutomatedProperty.AddObject, which walks attributed properties and enumerable
 * sub-objects. Remove walks them back out, GetSet and Update move values in either direction, and
 * LeakCheck reports what is still registered. UndoSetProperty stores one new value plus each
 * node's old value and reapplies them through PropertyManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Design;

using DevExpress.XtraEditors;
using System.Reflection;
using System.Collections;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Controls;
using System.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraVerticalGrid.Rows;
using System.ComponentModel;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;

namespace Console.Shared
{
    /// <summary>
    /// Pairs one tree node with the value its object's property held before an edit;
    /// UndoSetProperty keeps one per edited node.
    /// </summary>
    public class SetPropertyValue
    {
        public TreeListNode Node;
        public object OldValue;
    }

    /// <summary>
    /// Undo entry for setting one property, identified by _Name, to a single new value across
    /// several nodes; Add must be called once per node before UndoRedo is used.
    /// </summary>
    public class UndoSetProperty : IUndoItem
    {
        object _NewValue;
        string _Name;
        string _DisplayName;
        /// <summary>
        /// Tree list of the most recently added node, used when no edited node reports a TreeList
        /// at undo time.
        /// </summary>
        TreeList _tl;
        /// <summary>
        /// One record per edited node; its count is the object count shown by ToString.
        /// </summary>
        List<SetPropertyValue> _Values = new List<SetPropertyValue>();

        public UndoSetProperty(string DisplayName, string Name, object NewValue)
        {
            _DisplayName = DisplayName;
            _Name = Name;
            _NewValue = NewValue;
        }

        public void Add(TreeListNode Node, object OldValue)
        {
            SetPropertyValue spv = new SetPropertyValue();
            spv.Node = Node;
            spv.OldValue = OldValue;
            _Values.Add(spv);
            // Overwritten by each Add, so the last node's tree is the one kept.
            _tl = Node.TreeList;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        /// <summary>
        /// Undo true writes each node's stored old value back, false writes the shared new value to
        /// every node. It then selects exactly the touched nodes, focuses the grid row named after
        /// the property, and for "Value" on an IndicatorState refreshes the Name column. The result
        /// is always true.
        /// </summary>
        public bool UndoRedo(bool Undo)
        {
            TreeList tl = null;
            List<TreeListNode> NodesToSelect = new List<TreeListNode>();
            foreach (SetPropertyValue spv in _Values)
            {
                // Each node's Tag must hold a PropertyManager.ObjectData; the property is written
                // through SetCompoundProperty using the stored name.
                PropertyManager.SetCompoundProperty((spv.Node.Tag as PropertyManager.ObjectData).Object, _Name, Undo ? spv.OldValue : _NewValue);
                NodesToSelect.Add(spv.Node);
                // The tree is taken from the first node that has one, falling back to the one
                // remembered by Add.
                if (tl == null)
                    tl = spv.Node.TreeList;
                if (tl == null)
                    tl = _tl;
            }
            if (tl != null)
            {
                // Replacing the selection makes the property grid show the objects just changed.
                tl.Selection.Set(NodesToSelect);
                PropertyGridControl PropertyGrid = GetPropertyGrid(tl.Parent);
                if (PropertyGrid != null)
                {
                    // The row is found by field name equal to the property name; if the grid has
                    // no such row, nothing is focused.
                    DevExpress.XtraVerticalGrid.Rows.BaseRow br = PropertyGrid.GetRowByFieldName(_Name);
                    if (br != null)
                    {
                        PropertyGrid.MakeRowVisible(br);
                        PropertyGrid.FocusedRow = br;
                    }
                }

                if ("Value" == _Name)
                {
                    if (PropertyGrid != null)
                    {
                        object o = PropertyGrid.SelectedObject;
                        // Only the runtime type's simple name is compared, so any class named
                        // IndicatorState in any namespace matches.
                        if (o != null && "IndicatorState" == o.GetType().Name)
                        {
                            //We must update the other properties for IndicatorState as there are dependancies between the properties
                            foreach (TreeListNode tln in tl.Selection)
                            {
                                PropertyManager.ObjectData od = tln.Tag as PropertyManager.ObjectData;
                                if (od != null)
                                {
                                    object nodeObject = od.Object;
                                    object NewValue = null;
                                    // Reads "Value" back from each selected node's object and
                                    // writes it into that node's "Name" column; a failed read
                                    // writes null.
                                    if (!PropertyManager.GetCompoundProperty(nodeObject, _Name, ref NewValue))
                                        NewValue = null;

                                    tln.SetValue("Name", NewValue);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks up the control parent chain to the first PropertyManager and returns its grid, or
        /// null when no ancestor is a PropertyManager.
        /// </summary>
        private PropertyGridControl GetPropertyGrid(Control c)
        {
            PropertyManager Parent = null;
            while (c != null && Parent == null)
            {
                Parent = c as PropertyManager;
                c = c.Parent;
            }
            if(Parent != null)
                return Parent.propertyGridControl1;

            return null;
        }

        public override string ToString()
        {
            // For example, setting Value to 5 on three nodes gives: "Value" changed to "5" for 3
            // object(s).
            return string.Format( @"""{0}"" changed to ""{1}"" for {2} object(s)", _DisplayName, _NewValue, _Values.Count);
        }
    }

    public static class AutomatedProperties
    {
        /// <summary>
        /// Key is a full dotted ID such as "Pump1.Speed" or "Pump1.Motor.Speed"; several target
        /// objects can share one key, so each key maps to a list. AddObject and RemoveObject change
        /// it without locking and rely on the caller holding this lock.
        /// </summary>
        static Dictionary<string, List<AutomatedProperty>> _mapAutoProps = new Dictionary<string, List<AutomatedProperty>>();

        public static void Add(IAutomationSupport ias)
        {
            lock (_mapAutoProps)
            {
                // Objects without an APID are not registered at the top level.
                if ((ias == null) || string.IsNullOrEmpty(ias.APID))
                    return;

                AutomatedProperty.AddObject(ias, ref _mapAutoProps, ias.APID);
            }

        }

        /// <summary>
        /// Collects values of properties marked ConsoleBrowsableObjectsAttribute. A value that is
        /// not a collection is added once without recursion; each element of a collection is added
        /// and then searched itself, so nested collections flatten depth-first. Null values are
        /// skipped.
        /// </summary>
        static void GetSubObjects(object o, List<object> SubObjects)
        {
            PropertyInfo[] pi = o.GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(ConsoleBrowsableObjectsAttribute))).ToArray();
            foreach (PropertyInfo p in pi)
            {
                object po = p.GetValue(o, null);
                if (po == null)
                    continue;
                // Through covariance only collections of reference types match here; a string or a
                // List<int> is not an IEnumerable<object> and is added as a single object.
                IEnumerable<object> poe = po as IEnumerable<object>;
                if (poe == null)
                    SubObjects.Add(p.GetValue(o, null));
                else
                {
                    foreach (object subObject in poe)
                    {
                        SubObjects.Add(subObject);
                        GetSubObjects(subObject, SubObjects);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the same full names AddObject produced for this object and removes entries
        /// whose target is this exact instance. The caller must hold the map lock.
        /// </summary>
        internal static void RemoveObject(object o)
        {
            Type t = o.GetType();
            if (t == typeof(string))
                return;

            IAutomationSupport ias = o as IAutomationSupport;
            // The base name is the object's own APID; failing that, the parent's APID plus the
            // name of the parent property currently holding this instance, e.g. parent "Pump1"
            // with property Motor gives "Pump1.Motor". If neither applies it stays empty and keys
            // become ".Prop".
            string basename = "";
            if (ias != null)
            {
                basename = ias.APID;
                if (string.IsNullOrEmpty(basename))
                {
                    if ((ias.AutomationParent != null) && !string.IsNullOrEmpty(ias.AutomationParent.APID))
                    {
                        foreach (PropertyInfo pi in ias.AutomationParent.GetType().GetProperties())
                        {
                            if (!pi.CanRead)
                                continue;
                            // Reference comparison, so only the property holding this very
                            // instance matches.
                            if (pi.GetValue(ias.AutomationParent, null) == o)
                            {
                                basename = ias.AutomationParent.APID + "." + pi.Name;
                                break;
                            }
                        }
                    }
                }
            }

            foreach (PropertyInfo pi in t.GetProperties())
            {
                object[] caap = pi.GetCustomAttributes(typeof(AutomationEnabledAttribute), true);
                if (caap.Length == 0)
                    continue;

                if (caap.Length != 0)
                {
                    // Built only to compute FullName; constructing it also creates a realtime
                    // channel through the Channel setter.
                    AutomatedProperty ap = new AutomatedProperty(o, pi, basename);
                    List<AutomatedProperty> l = null;
                    if(_mapAutoProps.ContainsKey(ap.FullName))
                    {
                        l = _mapAutoProps[ap.FullName];
                        // Entries for ParentVisible are kept even for this target; LeakCheck and
                        // HasObject skip that name as well.
                        l.RemoveAll(x => x.Target == o && x.PropName != "ParentVisible");
                        // Empty lists are dropped so the key disappears from the map.
                        if (l.Count == 0)
                            _mapAutoProps.Remove(ap.FullName);
                    }
                }
            }
        }
        /// <summary>
        /// Sub-objects are removed before the object itself; a null argument is ignored.
        /// </summary>
        public static void Remove(IAutomationSupport ias)
        {
            if (ias == null)
                return;

            lock (_mapAutoProps)
            {
                List<object> l = new List<object>();
                GetSubObjects(ias, l);
                foreach (object o in l)
                {
                    RemoveObject(o);
                }
                RemoveObject(ias);
            }
        }

        /// <summary>
        /// Sends "Response(GetItemProperty,&lt;Error&gt;,&lt;Value&gt;)" to Dest through the local
        /// mailslot namespace; GetSet uses 0 for success and -1 for failure.
        /// </summary>
        public static void SendMailslotResponse(string Dest, int Error, string Value)
        {
            string szResponse = string.Format("Response(GetItemProperty,{0},{1})", Error, Value);
            Mailbox.Send(@"\\.\mailslot\" + Mailbox.MAILSLOT_NAME, Dest, szResponse);
        }

        /// <summary>
        /// name is a full key. With bSet every registered target receives value. Without it, value
        /// is either a mailslot path to reply to or a channel name that receives each target's
        /// current value.
        /// </summary>
        public static void GetSet(string name, string value, bool bSet)
        {
            List<AutomatedProperty> l = null;
            lock (_mapAutoProps)
            {
                try
                {
                    // A missing key throws KeyNotFoundException, which is caught and leaves l
                    // null.
                    l = _mapAutoProps[name];
                }
                catch (Exception) {}
                //Indicates that this is a mailslot response and we need to send a response since there are no parameters when we can write this response
                bool sendResponse = !bSet && value.StartsWith(@"\\.\");

                // An unknown name answers -1 with the name itself as the value.
                if (l == null || l.Count == 0)
                {
                    if (sendResponse)
                        SendMailslotResponse(value, -1, name);
                    return;
                }
                // Every target under the key is handled, so a read over a mailslot sends one
                // response per target.
                foreach (AutomatedProperty ap in l)
                {
                    try
                    {
                        if (bSet)
                        {
                            ap.Value = value;
                        }
                        else
                        {
                            if (sendResponse)
                                SendMailslotResponse(value, 0, ap.Value);
                            else
                            {
                                //Just get the value, we don't know the channel name, so guess
                                double dValue = 0;
                                int handle = -1;
                                short loc = -1;
                                // Tries the channel's "String Value" field first; a handle of -1
                                // means it was not found, and the value is then written as a
                                // double if it parses. Otherwise nothing is written.
                                RDB.RDBGetHandle(value, "String Value", ref loc, ref handle);
                                if(handle != -1)
                                {
                                    RDB.RDBWrite(handle, ap.Value);
                                }
                                else if(double.TryParse(ap.Value, out dValue))
                                {
                                    RDB.RDBGetHandleWriteDouble(value, dValue);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure on one target sends -1 and the loop goes on with the rest.
                        if (sendResponse)
                            SendMailslotResponse(value, -1, name);
                    }
                }
            }           
        }

        /// <summary>
        /// Pulls the current channel value into every registered property.
        /// </summary>
        public static void Update()
        {
            lock (_mapAutoProps)
            {
                foreach (List<AutomatedProperty> l in _mapAutoProps.Values)
                {
                    foreach (AutomatedProperty ap in l)
                        ap.Update();
                }
            }
        }

        /// <summary>
        /// Collects every prefix and number formed by the digits just before the last '.'. For
        /// "Tank12.Level" it adds ("Tank1", 2) and then ("Tank", 12), returning true. Without a '.'
        /// or without digits there, nothing is added and it returns false.
        /// </summary>
        private static bool ParseIDNum(string ID, List<string> BaseIDs, List<int> Nums)
        {
            int iSep = ID.LastIndexOf('.');
            if (iSep < 0)
                return false;

            --iSep;
            int i = iSep;
            for (; i >= 0 && char.IsDigit(ID[i]); --i)
            {
                string s1 = ID.Substring(0, i);
                int iNum = 0;
                if (!int.TryParse(ID.Substring(i, iSep - i + 1), out iNum))
                    break;
                BaseIDs.Add(s1);
                Nums.Add(iNum);
            }

            return i != iSep;
        }

        //For LogFormat, we need to be able to update ID;Values fields with increments. This method provides the input
        //to LabelSpec.IncrementIDParams to determine which fields to apply the increments to
        public static void GetIDsForIncrement(Dictionary<string, int> mapIDToNum)
        {
            // Keys with empty lists are skipped. Each candidate prefix maps to the highest number
            // seen: keys "Tank12.Level" and "Tank3.Level" give Tank→12 and Tank1→2. Entries
            // already in mapIDToNum take part in the maximum.
            List<int> Nums = new List<int>();
            List<string> IDs = new List<string>();
            lock (_mapAutoProps)
            {
                foreach (var v in _mapAutoProps.Keys)
                {
                    List<AutomatedProperty> l = _mapAutoProps[v];
                    if (l == null || l.Count == 0)
                        continue;

                    Nums.Clear();
                    IDs.Clear();

                    ParseIDNum(v, IDs, Nums);
                    for(int i = 0; i < IDs.Count; ++i)
                    {
                        string baseid = IDs[i];
                        int iNum = Nums[i];
                        if (!mapIDToNum.ContainsKey(baseid))
                        {
                            mapIDToNum.Add(baseid, iNum);
                        }
                        else
                        {
                            int iNumMax = mapIDToNum[baseid];
                            if (iNum > iNumMax)
                                mapIDToNum[baseid] = iNum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one warning per registered entry other than ParentVisible, naming its full ID and
        /// target.
        /// </summary>
        public static void LeakCheck(MsgLog log)
        {
            lock (_mapAutoProps)
            {
                if (_mapAutoProps.Count > 0)
                {
                    foreach (List<AutomatedProperty> items in _mapAutoProps.Values)
                    {
                        foreach (AutomatedProperty ap in items)
                        {
                            if (ap.PropName == "ParentVisible")
                                continue;
                            string s = string.Format("Property Leak detected: ID={0} on object {1}", ap.FullName, ap.Target);
                            log.Write(s, MsgLog.eMode.MSGLOGGER_MODE_RELEASE, MsgLog.eMsgType.MSGLOG_TYPE_WARNING);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Binds one property of one target object to a realtime channel with the same full name,
    /// converting between the channel's string form and the property's type.
    /// </summary>
    class AutomatedProperty
    {
        static ColorConverter _clrConverter = new ColorConverter();
        static FontConverter _fontConverter = new FontConverter();

        object _target;
        PropertyInfo _propinfo;
        string _fullname;
        IConsolePanel _targetPanel;
        /// <summary>
        /// Casts kept for dirty-flag handling; either or both may be null.
        /// </summary>
        IConsolePanelItem _targetItem;

        RealtimeValue _rvChannel;

        public AutomatedProperty(object target, PropertyInfo propinfo, string basename)
        {
            _target = target;
            _propinfo = propinfo;

            // For example, basename "Pump1" and property Speed give "Pump1.Speed".
            _fullname = string.Format( @"{0}.{1}", basename, propinfo.Name);
            // Each instance gets a channel named after its full ID as soon as it is constructed.
            Channel = _fullname;

            _targetPanel = _target as IConsolePanel;
            _targetItem = target as IConsolePanelItem;
        }

        public string PropName
        {
            get
            {
                return _propinfo.Name;
            }
        }
        public string FullName
        {
            get
            {
                return _fullname;
            }
        }

        public object Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Returns false when there is no channel or it reports no new data. Otherwise it copies
        /// the channel's string into the property only when it differs from the current string
        /// form, so unchanged values do not run the setter.
        /// </summary>
        public bool Update()
        {
            if (_rvChannel == null)
                return false;

            if (!_rvChannel.OnUpdateData())
                return false;

            string sValue = _rvChannel.Value;
            if (sValue != Value)
                Value = sValue;

            return true;
        }

        private bool IsTargetDirty()
        {
            // Dirty if either the item or the panel interface reports it.
            return ((_targetItem != null) && _targetItem.IsDirty) || ((_targetPanel != null) && _targetPanel.IsDirty);
        }

        private void ClearTargetDirty()
        {
            // The item interface takes precedence; if the target implements both, only the item
            // flag is cleared.
            if(_targetItem != null)
                _targetItem.IsDirty = false;
            else if(_targetPanel != null)
                _targetPanel.IsDirty = false;
        }

        public string Value
        {
            get
            {
                // Point and Size are formatted as "x,y" and "width,height" so PointParse and
                // SizeParse can read them back; other types use ToString.
                if (_propinfo.PropertyType == typeof(Point))
                {
                    try
                    {
                        Point pt = (Point)_propinfo.GetValue(_target, null);
                        return string.Format(@"{0},{1}", pt.X, pt.Y);
                    }
                    catch (Exception) { }
                }
                else if (_propinfo.PropertyType == typeof(Size))
                {
                    try
                    {
                        Size pt = (Size)_propinfo.GetValue(_target, null);
                        return string.Format(@"{0},{1}", pt.Width, pt.Height);
                    }
                    catch (Exception) { }
                }

                return _propinfo.GetValue(_target, null).ToString();
            }
            set
            {
                // Snapshotting the flag lets an automated write leave a clean target clean, while
                // a target already dirty stays dirty.
                bool bWasDirty = IsTargetDirty();
                try
                {
                    // Names are matched case-insensitively first; otherwise an integer is compared
                    // with each member's value. For an enum {Off=0, On=1}, "on" and "1" both
                    // select On, and "7" leaves the property unchanged.
                    if (_propinfo.PropertyType.IsEnum)
                    {
                        string[] s = Enum.GetNames(_propinfo.PropertyType);
                        bool bFound = false;
                        for (int i = 0; i < s.Length && !bFound; ++i)
                        {
                            if (string.Compare(s[i], value, true) == 0)
                            {
                                Array ary = Enum.GetValues(_propinfo.PropertyType);
                                _propinfo.SetValue(_target, ary.GetValue(i), null);
                                bFound = true;
                            }
                        }
                        int iVal = 0;
                        if (!bFound && int.TryParse(value, out iVal))
                        {
                            Array ary = Enum.GetValues(_propinfo.PropertyType);
                            for (int i = 0; i < ary.Length; ++i)
                            {
                                object o = ary.GetValue(i);
                                int iEnumValue = (int)o;
                                if (iVal == iEnumValue)
                                {
                                    _propinfo.SetValue(_target, o, null);
                                    break;
                                }
                            }
                        }
                    }
                    else if (_propinfo.PropertyType == typeof(bool))
                    {
                        bool bVal = false;
                        // "true"/"false" parse directly; otherwise a number above 0.5 means true,
                        // so "1" gives true and "0.5" gives false.
                        if (bool.TryParse(value, out bVal))
                        {
                            _propinfo.SetValue(_target, bVal, null);
                        }
                        else
                        {
                            decimal d = 0;
                            if(decimal.TryParse(value, out d))
                                _propinfo.SetValue(_target, d.CompareTo(0.5m) > 0, null);
                        }
                    }
                    else if (_propinfo.PropertyType == typeof(Color))
                    {
                        // ColorConverter accepts color names among other forms; a string it cannot
                        // convert throws, which the catch below swallows, leaving the property
                        // unchanged.
                        Color clrVal = (Color)_clrConverter.ConvertFromInvariantString(value);
                        _propinfo.SetValue(_target, clrVal, null);
                    }
                    else if(_propinfo.PropertyType == typeof(double))
                    {
                        // An equal value returns early without calling the setter; the dirty-flag
                        // step below is skipped, and nothing was written.
                        if(Double.Parse(Value) == Double.Parse(value))
                            return;
                        _propinfo.SetValue(_target, Convert.ChangeType(value, _propinfo.PropertyType), null);
                    }
                    else if (_propinfo.PropertyType == typeof(float))
                    {
                        if(float.Parse(Value) == float.Parse(value))
                            return;
                        _propinfo.SetValue(_target, Convert.ChangeType(value, _propinfo.PropertyType), null);
                    }
                    else if (_propinfo.PropertyType == typeof(Point))
                    {
                        Point ptCur = new Point(-1, -1);
                        Point ptNew = new Point(-1, -1);
                        // If the current value parses, the new point is written only when it
                        // differs; otherwise any parsable new point is written. Current "10,20"
                        // and new "10.7,20" truncate to the same point, so nothing is written.
                        bool bPointVariable = PointParse(Value, ref ptCur);
                        if (PointParse(value, ref ptNew) && (!bPointVariable || !ptNew.Equals(ptCur)))
                            _propinfo.SetValue(_target, ptNew, null);
                    }
                    else if (_propinfo.PropertyType == typeof(Size))
                    {
                        Size ptCur = new Size(-1, -1);
                        Size ptNew = new Size(-1, -1);
                        bool bSizeVarialbe = SizeParse(Value, ref ptCur);
                        if (SizeParse(value, ref ptNew) && (!bSizeVarialbe || !ptNew.Equals(ptCur)))
                            _propinfo.SetValue(_target, ptNew, null);
                    }
                    else
                    {
                        // Other types convert through Convert.ChangeType; failures fall into the
                        // catch and leave the property unchanged.
                        _propinfo.SetValue(_target, Convert.ChangeType(value, _propinfo.PropertyType), null);
                    }
                }
                catch (Exception) { }

                // Clears the flag only when this write is what made the target dirty.
                if (!bWasDirty && IsTargetDirty())
                    ClearTargetDirty();
            }
        }

        //Parse location string in "x,y" format
        private bool PointParse(string Value, ref Point pt)
        {
            // Needs at least two comma-separated parts that both parse as double; extra parts are
            // ignored and values truncate toward zero, so "3.9,4,5" gives (3,4). On failure pt is
            // left as passed in.
            bool bRet = false;
            try
            {
                string[] s = Value.Split(',');
                double d0 = 0;
                double d1 = 0;
                if (s.Length >= 2 && double.TryParse(s[0].Trim(), out d0) && double.TryParse(s[1].Trim(), out d1))
                {
                    pt.X = (int)d0;
                    pt.Y = (int)d1;
                    bRet = true;
                }
            }
            catch(Exception) {}
            return bRet;
        }

        //Parse size string in "x,y" format
        private bool SizeParse(string Value, ref Size pt)
        {
            // Same rules as PointParse, filling Width and Height.
            bool bRet = false;
            try
            {
                string[] s = Value.Split(',');
                double d0 = 0;
                double d1 = 0;
                if (s.Length >= 2 && double.TryParse(s[0].Trim(), out d0) && double.TryParse(s[1].Trim(), out d1))
                {
                    pt.Width = (int)d0;
                    pt.Height = (int)d1;
                    bRet = true;
                }
            }
            catch (Exception) { }
            return bRet;
        }

        public string Channel
        {
            get
            {
                if (_rvChannel == null)
                    return null;
                return _rvChannel.GetName();
            }
            set
            {
                // Replaces the bound channel with a fresh RealtimeValue for the given name.
                _rvChannel = RealtimeValue.Create(value, -1);
            }
        }

        /// <summary>
        /// True when any entry other than ParentVisible targets this exact instance.
        /// </summary>
        static bool HasObject(Dictionary<string, List<AutomatedProperty>> mapAutoProps, object o)
        {
            foreach (var v in mapAutoProps.Values)
            {
                foreach (AutomatedProperty ap in v)
                {
                    if (ap.PropName == "ParentVisible" || ap._target != o)
                        continue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First pass, run only when an APID is given or the object supplies one: each attributed
        /// property is registered under APID.Prop, with at most one entry per target per key, and
        /// its readable value is registered recursively under that name. Second pass: elements of
        /// every non-indexed property returning IEnumerable&lt;object&gt; are registered with no
        /// APID, so only elements carrying their own APID are added.
        /// </summary>
        internal static void AddObject(object o, ref Dictionary<string, List<AutomatedProperty>> mapAutoProps, string APID)
        {
            if (o == null)
                return;

            Type t = o.GetType();
            if (t == typeof(string))
                return;

            // No APID from the caller means the object's own APID is used, as for collection
            // elements.
            if (string.IsNullOrEmpty(APID))
            {
                IAutomationSupport ias = o as IAutomationSupport;
                if (ias != null)
                    APID = ias.APID;
            }

            PropertyInfo[] pia = t.GetProperties();
            if (!string.IsNullOrEmpty(APID))
            {
                foreach (PropertyInfo pi in pia)
                {
                    object[] caap = pi.GetCustomAttributes(typeof(AutomationEnabledAttribute), true);
                    if (caap.Length == 0)
                        continue;

                    if (caap.Length != 0)
                    {
                        AutomatedProperty ap = new AutomatedProperty(o, pi, APID);
                        List<AutomatedProperty> l = null;
                        if (!mapAutoProps.ContainsKey(ap.FullName))
                        {
                            l = new List<AutomatedProperty>();
                            mapAutoProps.Add(ap.FullName, l);
                        }
                        else
                        {
                            l = mapAutoProps[ap.FullName];
                        }

                        // Compares by target reference, so adding the same object again does not
                        // duplicate its entries.
                        bool found = false;
                        foreach(AutomatedProperty apNext in l)
                        {
                            if(apNext.Target == o)
                            {
                                found = true;
                                break;
                            }
                        }
                        if(!found)
                            l.Add(ap);
                    }
                    if (pi.CanRead)
                    {
                        // Nested values extend the name, e.g. "Pump1.Motor" then
                        // "Pump1.Motor.Speed"; a null value returns at once.
                        AddObject(pi.GetValue(o, null), ref mapAutoProps, APID + "." + pi.Name);
                    }
                }
            }
            foreach (PropertyInfo pi in pia)
            {
                try
                {
                    ParameterInfo[] paa = pi.GetIndexParameters();
                    // Indexers are skipped because GetValue without index arguments cannot read
                    // them.
                    if (paa != null && paa.Length != 0)
                        continue;
                    // Each property is tried on its own; a throwing getter or enumeration only
                    // skips that property.
                    IEnumerable<object> subObjects = pi.GetValue(o, null) as IEnumerable<object>;
                    if (subObjects == null)
                        continue;
                    foreach (object subObject in subObjects)
                    {
                        AddObject(subObject, ref mapAutoProps, null);
                    }
                }
                catch(Exception) { }
            }
        }
    }
}
