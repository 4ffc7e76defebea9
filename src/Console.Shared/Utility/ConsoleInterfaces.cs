/*
 * Interfaces that connect the main frame, layouts, panels and the property manager. IConsoleApp is
 * what layouts and panels call on the main frame: panel limits, undo, notifications, property
 * display. IConsolePanel is what the host calls on each panel: data and UI updates, messages, its
 * action menu, and read-only and dirty state. ConsolePanelBase implements IConsolePanel and
 * IXmlNodeSerialize, giving them overridable defaults. The remaining interfaces are single-purpose
 * hooks for hosts, items, permissions and the property tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraBars;

namespace Console.Shared
{
    /// <summary>The main frame of the program (frmMain): what layouts, panels and the property manager ask of it.</summary>
    public interface IConsoleApp
    {
        string MessageBoxTitle { get; }
        bool ReadOnly { get; }
        UndoManager UndoManager { get; }

        bool CanAddPanel(string PanelType, bool ShowAlert);
        bool CanClosePanel();
        void DuplicatePanel(Form Layout, Form Panel, Rectangle Bounds, string PanelXml);
        void FillDuplicateMenu(BarSubItem Menu, ItemClickEventHandler Handler, Form Layout);
        bool HandleHotKey(ref Message msg, Keys keyData);
        bool IsLayoutFloating(Form Layout);
        bool IsPanelToHide(string PanelType);
        bool IsPropertyToHide(string TypeName, string PropertyName, object[] Objects);
        void LayoutClosed(Form Layout, bool Saved);
        void OnPanelAdded(object Panel);
        void OnPanelRemoved(object Panel);
        void PanelActivated(object Panel, object SubObject);
        void PanelProperties(object Panel, string PropertyName);
        void SubObjectsSelected(IEnumerable<object> Objects);
        DialogResult Toolbar_ExportBeforeImport();
        void UpdatePanelBackground(Form Panel);
        void _MsgNotify(string Message, MsgLog.eMsgType Type);
    }

    public interface IConsolePanel
    {
        PopupMenu Actions { get; }
        /// <summary>
        /// The interface asks only for a setter; ConsolePanelBase also provides a getter.
        /// </summary>
        int CircuitIndex { set; }
        bool IsDirty { get; set; }
        bool ReadOnly { get; set; }
        void OnMessage(string Message);
        void OnUpdateData();
        void OnUpdateUI();
    }

    public interface IConsolePanelHost
    {
        void SubObjectsSelected(IEnumerable<object> Objects);
    }

    public interface IConsolePanelItem
    {
        bool IsDirty { get; set; }
    }

    public interface IConsoleItemManager
    {
        void SetItems(List<Control> NewOrder);
    }

    public interface IPermissionProvider
    {
        bool HasPermission(string Name);
    }

    public interface IPropertiesObject
    {
        bool Loaded { get; }
        object GetObject();
        void Load();
    }

    public interface IPropertiesRoot
    {
        void ShowAllProperties(PropertyManager Manager);
    }

    public interface IPropertyManagerSupport
    {
        PopupMenu ContextMenuActions { get; }
    }

    public interface IUpdateHandles
    {
        void UpdateHandles();
    }

    public interface IXmlNodeSerialize
    {
        /// <summary>
        /// Read true loads the object from node, and false writes the object into it.
        /// </summary>
        void ReadWrite(bool Read, XmlNode node);
    }
}
