/*
 * Modal property-grid editor that opens the channel selection dialog with fixed flags and returns
 * the chosen channel name.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;

namespace Console.Shared
{
	/// <summary>
	/// Calls channel select dialog and returns selection.
	/// </summary>
	public class StandardChannelEditor : UITypeEditor
	{
		public StandardChannelEditor()
		{
        }

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
            return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			StringBuilder csChan = new StringBuilder(256);
			string text = value as string;
            string apid = "";
            // Only the edited object's own APID is used, without walking parents; a null context
            // leaves apid empty.
            if(null != context)
            {
                IAutomationSupport o = context.Instance as IAutomationSupport;
                apid = (null != o) ? o.APID : "";
            }
			if (1 == Displays.SelectChannelNameEx(text, csChan, csChan.Capacity, 
                4u, INI.IsSolutionWinBC(), apid)
                )
				return csChan.ToString();
			// On cancel the value comes back as a string, or null if it was not one.
			return text;
		}
	}
}
