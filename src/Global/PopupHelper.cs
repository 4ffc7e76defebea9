/*
 * Builds and shows a right-click menu for a console panel by copying the panel's own Actions
 * items, followed by the shared popupMenu items, into a new PopupMenu on the same bar manager. In
 * design mode the menu is also attached to the panel as its context menu, and BeforePopup cancels
 * it while the panel has no selection. That check reads the panel stored in a static field, so it
 * always uses the panel from the latest design-mode call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;

namespace Console.Shared
{
    public static class PopupHelper
    {
        private static ConsolePanelBase _uc;

        public static void ShowPanelPopupMenu(IConsolePanel cp, PopupMenu popupMenu)
        {
            FixFocusBehavior(cp);

            ConsolePanelBase uc = cp as ConsolePanelBase;

            // In design mode a panel without a selection gets no menu at all.
            if (AppInfo.DesignMode && uc != null && !uc.HasSelection)
            {
                return;
            }

            PopupMenu popups = new PopupMenu(popupMenu.Manager);

            if (cp != null)
            {
                PopupMenu menu = cp.Actions;

                if (menu != null && menu.LinksPersistInfo.Count > 0)
                {
                    foreach (LinkPersistInfo info in menu.LinksPersistInfo)
                    {
                        popups.AddItem(info.Item);
                    }
                }
            }

            foreach (LinkPersistInfo info in popupMenu.LinksPersistInfo)
            {
                BarItemLink link = popups.AddItem(info.Item);
                // Only the shared items keep their group separators; the panel's actions are added
                // without them.
                if (info.Link.BeginGroup)
                {
                    link.BeginGroup = true;
                }
            }

            popups.Manager.ShowFullMenus = true;
            bool show = true;

            if (AppInfo.DesignMode)
            {
                _uc = cp as ConsolePanelBase;
                popups.Manager.SetPopupContextMenu(_uc, popups);// make sure right click works on child controls
                popups.BeforePopup += new CancelEventHandler(Popup_BeforePopup);

                // In design mode, panels whose type name contains "ChannelListPanel" get the menu
                // attached as their context menu but are not popped up here.
                if (_uc != null && _uc.GetType().Name.IndexOf("ChannelListPanel", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    show = false;
                }
            }

            if (show)
            {
                Point CursorPos = Cursor.Position;
                popups.ShowPopup(CursorPos);
            }
        }

        private static void Popup_BeforePopup(object sender, CancelEventArgs e)
        {
            if (_uc == null)
            {
                return;
            }
            if (!_uc.HasSelection)
            {
                e.Cancel = true;
            }
            return;
        }
        public static void FixFocusBehavior(Control _this, object sender, QueryShowPopupMenuEventArgs e)
        {
            // Focuses the control the popup is requested for, so its commands act on that control.
            if (e.Control != null)
            {
                e.Control.Focus();
            }
        }

        public static void FixFocusBehavior(IConsolePanel cp)
        {
            Control c = cp as Control;
            if (c != null)
            {
                c.Focus();
            }
        }
    }
}
