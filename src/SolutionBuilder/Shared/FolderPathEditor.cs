/*
 * Property-grid editor that picks a folder with a folder browser dialog. It returns the chosen
 * folder after INI.ReplacePathWithMacros, or the old value if the dialog is cancelled.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel;

namespace Console.Shared
{
   public class FolderPathEditor : UITypeEditor
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         string sVal = value as string;
         // A null value, or one that is not a string, is treated as an empty string.
         if (sVal == null) { sVal = ""; }
         string sInitialPath = INI.Read("", sVal, "");

         using FolderBrowserDialog folderDlg = new FolderBrowserDialog();

         foreach (Attribute a in context.PropertyDescriptor.Attributes)
         {
            FilterStringLocalizedAttribute fa = a as FilterStringLocalizedAttribute;
            if (fa == null) { continue; }
            break; // We don't currently use the filter.
         }

         if (DialogResult.OK != folderDlg.ShowDialog()) { return value; }

         return (INI.ReplacePathWithMacros(folderDlg.SelectedPath));
      }
   }
}
