/*
 * Shows a modal WinForms picker over the non-empty names in RDB.ChannelNames, sorted
 * case-insensitively. Typing in the filter box rebuilds the list from the names that contain the
 * text, ignoring case, and OK is enabled only while an item is selected. On OK or a double-click,
 * the chosen name is written into sb, cut to capacity, and 1 is returned. Any other close returns
 * 0 and leaves sb untouched.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Console.Shared
{
    public static class Displays
    {
        /// <summary>
        /// Channel selection dialog over RDB.ChannelNames: a filter box (typing narrows the list),
        /// the list, OK/Cancel. Returns 1 with the chosen name in sb, 0 when cancelled.
        /// </summary>
        public static int SelectChannelNameEx(string initial, StringBuilder sb, int capacity, uint flags, bool isWinBC, string apid)
        {
            string[] names;
            try
            {
                // If reading the names throws, the dialog opens empty and OK stays disabled, so it
                // can only return 0.
                names = RDB.ChannelNames.Where(n => !string.IsNullOrEmpty(n)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
            }
            catch (Exception)
            {
                names = new string[0];
            }

            using (Form form = new Form())
            {
                TextBox filter = new TextBox { Dock = DockStyle.Top };
                ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Top | AnchorStyles.Right, Enabled = false };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right };
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);
                // These positions come from the panel's default width before docking; the right
                // anchor then keeps the same gap to the right edge as docking widens the panel.
                cancel.Location = new Point(buttons.Width - cancel.Width - 8, 6);
                ok.Location = new Point(cancel.Left - ok.Width - 8, 6);

                form.Text = string.IsNullOrEmpty(apid) ? "Select Channel" : "Select Channel - " + apid;
                form.Size = new Size(360, 480);
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                // The Fill list is added first so it is docked last and takes the space that the
                // top filter and the bottom button panel leave.
                form.Controls.Add(list);
                form.Controls.Add(filter);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                Action fill = () =>
                {
                    string f = filter.Text.Trim();
                    object selected = list.SelectedItem;
                    list.BeginUpdate();
                    list.Items.Clear();
                    list.Items.AddRange(names.Where(n => f.Length == 0 || n.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0).ToArray<object>());
                    list.EndUpdate();
                    // A selection that survives the new filter is kept; when exactly one name
                    // remains it is selected, so Enter accepts it.
                    if (selected != null && list.Items.Contains(selected))
                        list.SelectedItem = selected;
                    else if (list.Items.Count == 1)
                        list.SelectedIndex = 0;
                    ok.Enabled = list.SelectedItem != null;
                };
                filter.TextChanged += (s, e) => fill();
                list.SelectedIndexChanged += (s, e) => ok.Enabled = list.SelectedItem != null;
                list.DoubleClick += (s, e) =>
                {
                    if (list.SelectedItem != null)
                        form.DialogResult = DialogResult.OK;
                };
                filter.KeyDown += (s, e) =>
                {
                    if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) && list.Items.Count > 0)
                    {
                        // Up and Down in the filter box move the list selection, clamped to the
                        // ends: with no selection (-1), Down gives index 0, and Up at index 0
                        // stays at 0.
                        int i = list.SelectedIndex + (e.KeyCode == Keys.Down ? 1 : -1);
                        list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, i));
                        e.Handled = true;
                    }
                };

                fill();
                // An initial name that matches ignoring case is preselected; a null or empty
                // initial matches nothing, because empty names were dropped.
                string match = names.FirstOrDefault(n => n.Equals(initial ?? "", StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    list.SelectedItem = match;
                form.ActiveControl = filter;

                if (form.ShowDialog() != DialogResult.OK || list.SelectedItem == null)
                    return 0;
                string name = list.SelectedItem.ToString();
                sb.Clear();
                // A positive capacity keeps at most capacity-1 characters: capacity 8 and a
                // 10-character name keep the first 7. Zero or less keeps the whole name.
                sb.Append(capacity > 0 && name.Length > capacity - 1 ? name.Substring(0, capacity - 1) : name);
                return 1;
            }
        }
    }
}
