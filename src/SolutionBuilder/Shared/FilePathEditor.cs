/*
 * Property-grid editor that picks a file with an open-file dialog. The current value is resolved
 * through INI.Read to an initial path. The filter comes from the first
 * FilterStringLocalizedAttribute on the property. The chosen file is returned after
 * INI.ReplacePathWithMacros; cancelling returns the old value.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

namespace Console.Shared
{
   public class FilePathEditor : UITypeEditor
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         string sVal = value as string;
         if (sVal == null) { sVal = ""; }
         string sInitialPath = INI.Read("", sVal, "");

         using OpenFileDialog saveFileDlg = new OpenFileDialog();
         foreach (Attribute a in context.PropertyDescriptor.Attributes)
         {
            FilterStringLocalizedAttribute fa = a as FilterStringLocalizedAttribute;
            if (fa == null) { continue; }
            saveFileDlg.Filter = fa.FilterString;
            break;
         }

         // Path parsing can throw on a malformed initial path. Any such failure leaves the dialog
         // at its default folder and file name.
         try
         {
            saveFileDlg.InitialDirectory = Path.GetDirectoryName(sInitialPath);
            saveFileDlg.FileName = Path.GetFileName(sInitialPath);
         }
         catch { }

         if (DialogResult.OK != saveFileDlg.ShowDialog()) { return value; }

         return (INI.ReplacePathWithMacros(saveFileDlg.FileName));
      }

   }
}
