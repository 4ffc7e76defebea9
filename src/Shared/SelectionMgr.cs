using DevExpress.XtraBars;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;


namespace Console.Shared
{
   /// <summary>
   /// class to move/adjust Properties of controls in Panels
   /// within the umbrella user control, you must have Panel as the first child and these
   /// child-controls to be dragged around must implement IXmlNodeSerialize
   /// 
   ///  example usage:
   /// public partial class SelectionTestPanel : FormReleaseBase
   /// {
   ///  SelectionMgr m_SelMgr = new SelectionMgr();
   /// public SelectionTestPanel()
   /// {
   ///    InitializeComponent();
   ///    barManager1.BeginUpdate();
   ///    GridControl gcx = new GridControl();
   ///    gcx.Size = new Size(20, 20);
   ///    gcx.Name = "Grid";
   ///    panel0.Controls.Add(gcx);
   ///    barManager1.QueryShowPopupMenu += BarManager1_QueryShowPopupMenu;
   ///    barManager1.EndUpdate();
   /// }
   /// 
   /// private void BarManager1_QueryShowPopupMenu(object sender, QueryShowPopupMenuEventArgs e)
   /// {
   ///    m_SelMgr.HandleQueryShowPopupMenu(this, sender, e);
   /// }
   /// </summary>
   public class SelectionMgr
   {
      /// <summary>
      /// Only the first Panel child is used. Controls elsewhere are never selected.
      /// </summary>
      private Panel GetPanel(UserControl uc)   // helper function to find panel in user control
      {
         return uc.Controls.OfType<Panel>().FirstOrDefault();
      }

      // binding data of dragged controls may not always have 'Selected' property
      public static bool IsSelected(object o)
      {
         // The property is looked up by name and cast to bool. A Selected property of another type
         // throws, and a missing one reads as false.
         PropertyInfo p = o.GetType().GetProperty("Selected");
         if (null == p) return false;

         return (bool)p.GetValue(o, null);
      }
      /// <summary>
      /// Does nothing when the object has no Selected property.
      /// </summary>
      public void Select(object o, bool Selected)
      {
         PropertyInfo p = o.GetType().GetProperty("Selected");
         if (null == p) return ;

         p.SetValue(o, Selected, null);
      }

      /// <summary>
      /// For cursor position, if an object implementing IXmlNodeSerialize is found, it becomes selected.
      /// To support multiple selection, holding down <ctrl> retains previous selection and adds another.
      /// Selecting an object without holding down <ctrl> deselects all other selected objects.
      /// </summary>
      /// <param name="uc"></param>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      public void HandleQueryShowPopupMenu(UserControl uc, object sender, QueryShowPopupMenuEventArgs e)
      {
         Panel pnl = GetPanel(uc);
         if (pnl == null) return;
         // PointToClient expects screen coordinates.
         var xy = pnl.PointToClient(e.Position);   // mouse position in cliennt coords (container of FormProperties)
         // GetChildAtPoint sees only direct children. A child that does not implement
         // IXmlNodeSerialize is treated like white space and clears the whole selection.
         IXmlNodeSerialize c = pnl.GetChildAtPoint(xy) as IXmlNodeSerialize;           // convert point to object
         if (c == null)    // if picking white space
         {
            foreach (IXmlNodeSerialize d in pnl.Controls.OfType<IXmlNodeSerialize>())
            {
               Select(d, false);
            }
         }
         else
         {
            // Control key down
            bool B_Control_Key = Control.ModifierKeys.HasFlag(Keys.Control);

            // When not holding down CONTROL key,  the only selected object must be the one we are on top-of
            if (!B_Control_Key)
            {
               // during design time, allow user to mutliselect. Otherwise, accelerator (resuder input) modes break.

               if (!AppInfo.DesignMode || GetSelection(uc).Count == 1)
               {// none of these must me selected except c
                  foreach (IXmlNodeSerialize d in pnl.Controls.OfType<IXmlNodeSerialize>())
                  {
                     if (d != c)
                     {
                        Select(d, false);
                     }
                  }
               }
            }

            // during design time, single object is always selected. Otherwise edit box dialog pops up on next TAB
            // else control key toggles selected property
            if (AppInfo.DesignMode || !B_Control_Key)
            {
               Select(c, true);
            }
            else
            {
               if (B_Control_Key)
               {
                  Select(c, !IsSelected(c));
               }
            }
         }
      }
      /// <summary>
      /// Results come in panel child order and include only IXmlNodeSerialize controls.
      /// </summary>
      public List<Control> GetSelection(UserControl uc)
      {
         List<Control> Results = new List<Control>();
         Panel pnl = GetPanel(uc);
         if (pnl != null)
         {
            foreach (Control c in pnl.Controls)
            {
               IXmlNodeSerialize d = c as IXmlNodeSerialize;
               if (d != null)
               {
                  if (IsSelected(c))
                  {
                     Results.Add(c);
                  }
               }
            }
         }
         return Results;
      }


   }
}
