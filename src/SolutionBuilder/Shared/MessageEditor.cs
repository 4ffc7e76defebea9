/*
 * Property-grid editor for a message string. If the edited object's MessageType property equals
 * "PythonScript", ignoring case, a PythonForm is tried. It is kept only if it parses the message,
 * finds scripts and reports itself editable; otherwise a MessageForm edits the destination and
 * message. The chosen form is shown modally and its DestinationAndMessage is returned on OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace Console.Shared
{
   public class MessageEditor : UITypeEditor
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         string currMessage = (string)value;
         object instance = context.Instance;

         MessageForm form = null;
         PythonForm pythonForm = null;
         Form serviceForm = null;
         string MessageType = "";
         // MessageType is read by reflection, so any object works. A missing property, a null
         // value or an exception leaves it empty, which selects the plain form.
         try
         {
            System.Reflection.PropertyInfo PI = instance.GetType().GetProperty("MessageType");
            if (PI != null)
            {
               object pv = PI.GetValue(instance);
               if (pv != null)
               {
                  MessageType = pv.ToString();
               }
            }
         }
         catch (Exception) { }

         if (0 == string.Compare(MessageType, "PythonScript", true))
         {
            pythonForm = new PythonForm();
            if (pythonForm.ParseMessage(currMessage))
            {
               if (pythonForm.EnumerateScripts() && pythonForm.IsEditable)
               {
                  serviceForm = pythonForm;
               }
            }
            // Clearing pythonForm when it was rejected makes the return below use form instead.
            if (serviceForm == null) { pythonForm = null; }
         }

         if (serviceForm == null)
         {
            form = new MessageForm();
            form.DestinationAndMessage = currMessage;
            serviceForm = form;
         }

         IWindowsFormsEditorService svc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

         if (DialogResult.OK != svc.ShowDialog(serviceForm))
         {
            return value;
         }

         if (null != pythonForm) { return pythonForm.DestinationAndMessage; }
         return form.DestinationAndMessage;
      }
   }
}
