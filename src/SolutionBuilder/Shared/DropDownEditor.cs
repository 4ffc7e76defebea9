/*
 * Property-grid editors. DropDownEditor shows the strings returned by GetList in a dropdown list
 * box and closes the dropdown when the selection changes. UnitsEditor and GlobalBufferEditor
 * supply those lists. PythonScriptEditor hands editing to a method it loads at run time from a
 * separate assembly.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Console.Shared
{
   public abstract class DropDownEditor : UITypeEditor
   {
      private IWindowsFormsEditorService _svc;
      /// <summary>
      /// Set in EditValue before GetList is called, so subclasses can reach the object being edited
      /// through it.
      /// </summary>
      protected ITypeDescriptorContext _context;
      public abstract IEnumerable<string> GetList();
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.DropDown;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         _context = context;
         _svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
         var lb = new ListBoxControl()
         {
            SelectionMode = SelectionMode.One,
         };
         lb.SelectedValueChanged += (lb_SelectedValueChanged);

         foreach (string ctl in GetList())
         {
            int i = lb.Items.Add(ctl);
            if (ctl == (string)value) { lb.SelectedIndex = i; }
         }
         // If the current value is not among the listed strings, it is appended and selected so it
         // still shows in the list.
         if (lb.SelectedItem == null)
         {
            int i = lb.Items.Add( ( string)value);
            lb.SelectedIndex = i;
         }
         _svc.DropDownControl(lb);
         // Returns the selected string once the dropdown closes, or the original value when
         // nothing is selected.
         if (lb.SelectedItem == null) return value;

         return lb.SelectedItem;
      }

      // event handler
      void lb_SelectedValueChanged(object sender, EventArgs e)
      {
         _svc.CloseDropDown();
      }
   }

   public class UnitsEditor : DropDownEditor
   {
      public interface IUnitsProvider
      {
         List<string> GetUnitsEditorList();
      }
      public override IEnumerable<string> GetList()
      {
         var ls = new List<string>();
         IUnitsProvider p = null;
         // The list comes from the edited object itself when it implements IUnitsProvider;
         // otherwise the list is empty.
         if (_context != null)
            p = _context.Instance as IUnitsProvider;

         if (p != null)
         {
            ls.AddRange(p.GetUnitsEditorList());
         }
         return ls;
      }
   }

   public class PythonScriptEditor : UITypeEditor
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         // Loads the editor assembly from the application's base folder and calls its static
         // EditPythonScript by reflection. It passes the provider and the current value, and
         // returns whatever that call returns.
         var asm = System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolutionBuilder.Editors.dll"));

         System.Type typeDefn = asm.GetType("SolutionEditors.ScriptEditor");
         var editMethod = typeDefn.GetMethod("EditPythonScript");
         return editMethod.Invoke(null, new object[] { provider, value });
      }
   }

   public class GlobalBufferEditor : DropDownEditor
   {
      public override IEnumerable<string> GetList()
      {
         // Buffer names are sorted in place before they are shown.
         var bufList = RDB.GBMListBufferNames();
         bufList.Sort();
         return bufList;
      }
   }
}
