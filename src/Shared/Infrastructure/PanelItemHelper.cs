/*
 * Hit-tests a panel's sub-objects by reflection. It walks public properties marked
 * ConsoleBrowsableObjects, reads collections item by item, and descends into each item before
 * testing the item itself, so the deepest match wins. An item hits when its associated control is
 * visible, has a handle and covers the screen point.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Console.Shared
{
    public static class PanelItemHelper
    {
        /// <summary>
        /// The [ConsoleBrowsableObjects] sub-object of the panel (nested ones first) whose control
        /// lies under the screen point, or null.
        /// </summary>
        public static object GetConsoleBrowsableObjectAtPoint(UserControl panel, Point screenPoint)
        {
            return panel == null ? null : FindAt(panel, screenPoint, 0);
        }

        private static object FindAt(object owner, Point screenPoint, int depth)
        {
            // The depth limit stops the walk on objects that refer back to each other.
            if (depth > 8)
                return null;
            // Indexers are excluded because GetValue without arguments cannot read them.
            foreach (PropertyInfo prop in owner.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0
                && Attribute.IsDefined(p, typeof(ConsoleBrowsableObjectsAttribute))))
            {
                object value;
                try
                {
                    value = prop.GetValue(owner, null);
                }
                catch (Exception)
                {
                    // A property whose getter throws is skipped rather than ending the search.
                    continue;
                }
                // Strings are enumerable but are treated as single values. A lone value, null
                // included, is wrapped in a one-item array and skipped below if null or a string.
                IEnumerable items = (value is IEnumerable && !(value is string)) ? (IEnumerable)value : new object[] { value };
                foreach (object item in items)
                {
                    if (item == null || item is string)
                        continue;
                    object inner = FindAt(item, screenPoint, depth + 1);
                    if (inner != null)
                        return inner;
                    Control c = ControlOf(item);
                    if (c != null && c.Visible && c.IsHandleCreated && ScreenBounds(c).Contains(screenPoint))
                        return item;
                }
            }
            return null;
        }

        private static Rectangle ScreenBounds(Control c)
        {
            // A child's Bounds are in its parent's client coordinates, so the parent converts
            // them; a control with no parent converts its own client area.
            return c.Parent != null ? c.Parent.RectangleToScreen(c.Bounds) : c.RectangleToScreen(c.ClientRectangle);
        }

        /// <summary> The item itself when it is a Control, else its public property of a Control type (one named "Control" first). </summary>
        private static Control ControlOf(object item)
        {
            Control c = item as Control;
            if (c != null)
                return c;
            // Parent, Owner and TopLevelControl are excluded because they point to containers,
            // which would hit-test the whole area around the item.
            PropertyInfo prop = item.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && typeof(Control).IsAssignableFrom(p.PropertyType)
                    && p.Name != "Parent" && p.Name != "Owner" && p.Name != "TopLevelControl")
                .OrderBy(p => p.Name == "Control" ? 0 : 1).FirstOrDefault();
            try
            {
                return prop == null ? null : prop.GetValue(item, null) as Control;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
