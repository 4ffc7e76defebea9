/*
 * Provides modal property-grid editors that let a user pick a channel name from an external
 * selection dialog. The grid-facing EditValue finds an APID by walking the edited object's
 * automation parents, then calls the string-based EditValue. That method builds a flag word from
 * CASTrace and CASStatChan and repeats the dialog until an allowed channel is chosen or the dialog
 * is cancelled. The subclasses only preset these option properties.
 */
using System.Text;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;

namespace Console.Shared
{
	public class ChannelEditor : UITypeEditor
	{
		/// <summary>
		/// Set while a dialog is open; a nested call during that time returns the incoming value
		/// unchanged.
		/// </summary>
		bool _InEdit;
		// Indicate whether the numeric channel only
		public bool NumericOnly {get; set;}
		//controls the kind of channels
		public bool CASTrace {get; set;}
		public bool CASStatChan {get; set;}

		public ChannelEditor()
		{
			this.NumericOnly = false;
		}

		public ChannelEditor(bool _NumericOnly)
		{
			this.NumericOnly = _NumericOnly;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
            return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			string apid = "";
			IAutomationSupport o = context.Instance as IAutomationSupport;
			// The first object up the AutomationParent chain with a non-empty APID wins; if none
			// has one, apid stays empty.
			for (; null != o; o = o.AutomationParent)
			{
				if (o.APID != "")
				{
					apid = o.APID;
					break;
				}
			}

			object result = value;
			if (!_InEdit)
			{
				this._InEdit = true;
				result = EditValue(apid, value);
				this._InEdit = false;
			}
			return result;
		}

		public object EditValue(string apid, object value)
		{
			StringBuilder sb = new StringBuilder(256);
			string initial = value as string;
			uint flags = 4;
			if (this.CASTrace)
				flags |= 16u;
			if (this.CASStatChan)
				flags |= (32 | 64);
			
			while (true)
			{
				// Any result other than 1 leaves the loop and returns the original value.
				if (1 == Displays.SelectChannelNameEx(initial, sb, sb.Capacity, flags, INI.IsSolutionWinBC(), apid))
				{

					// When NumericOnly is set, a virtual string channel is refused with a message
					// and the dialog opens again.
					if (this.NumericOnly && RDB.GetChanType(RDB.GetChannelType(sb.ToString())).StartsWith("Virtual String"))
					{
						DevExpress.XtraEditors.XtraMessageBox.Show(Resources.VSNotAllowed, Form.ActiveForm?.Text);
						continue;
					}
					return sb.ToString();
				}
				break;
			}
			return value;
		}
	}

	public class NumericChannelEditor : ChannelEditor
	{
		public NumericChannelEditor()
		{
			this.NumericOnly = true;
		}
	}

	public class TraceChannelEditor : NumericChannelEditor
	{
		public TraceChannelEditor()
		{
			this.CASTrace = true;
		}
	}

    public class StatChannelEditor : ChannelEditor
    {
        public StatChannelEditor()
        {
            this.CASStatChan = true;
        }
    }
}
