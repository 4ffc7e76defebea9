/*
 * Implements a dialog for picking a Python script file and one of its functions, filling in
 * argument values in a grid, and building a mailslot command string from the choice. PythonScript
 * lists the "def" lines in a .py file as PythonFunction objects on first access. Each
 * PythonFunction holds typed PythonArgument entries. Call ParseMessage to preload an existing
 * command before the form is shown. The Load handler then selects the matching script and
 * function, creating starred placeholders if none match, and copies in the argument values. After
 * the dialog closes, DestinationAndMessage rebuilds the command from the current selection and
 * grid rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.LookAndFeel;
using DevExpress.UserSkins;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using Console.Shared;

namespace Console
{
	public partial class PythonForm : XtraForm
	{
		/// <summary>
		/// Static, so window size, position and splitter position carry over to every later
		/// instance of the form while the process runs.
		/// </summary>
		static PythonFormSettings Settings = null;  //  To store size and position
		List<PythonScript> Scripts = new List<PythonScript>();
		/// <summary>
		/// Bound to the grid as its data source; the grid rows are the argument values, kept in
		/// step with the selected function's argument list by OnFunctionChanged.
		/// </summary>
		List<PythonArgument> ArgValues = new List<PythonArgument>();

		/// <summary>
		/// Stays null until ParseMessage succeeds; when it is null or empty, Load leaves both
		/// lookups unselected.
		/// </summary>
		PythonMailslotMessage Message;
		/// <summary>
		/// True for the whole Load handler, so the EditValueChanged handlers do not reset the
		/// preloaded function or clear the preloaded argument values.
		/// </summary>
		bool Loading = false;

		//======================================================================

		public PythonForm()
		{
			InitializeComponent();
			// Settings saved by an earlier instance are applied here, and again at the end of
			// Load.
			LoadSettings();

			Load += PythonForm_Load;
			SizeChanged += HandleSaveSettings;
			LocationChanged += HandleSaveSettings;
			FormClosing += HandleFormClosing;

			splitContainerControl1.SplitterMoved += HandleSaveSettings;

			editScript.Properties.DataSource = Scripts;
			editScript.EditValueChanged += EditScript_EditValueChanged;
			editScript.CustomDrawCell += EditScript_CustomDrawCell;

			editFunction.EditValueChanged += EditFunction_EditValueChanged;
			editFunction.CustomDrawCell += EditFunction_CustomDrawCell;

			editDescription.Properties.BeforeShowMenu += EditDescription_BeforeShowMenu;


			gridControl1.DataSource = ArgValues;
		}

		//======================================================================
		public bool ParseMessage(string Message)
		{
			PythonMailslotMessage Msg = new PythonMailslotMessage();
			// An empty input still stores an unparsed message object; when Msg.Parse fails, the
			// previously stored message stays in place.
			if(string.IsNullOrEmpty(Message) || Msg.Parse(Message))
			{
				this.Message = Msg;
			}
			return (this.Message != null);
		}

		//======================================================================
		public bool EnumerateScripts()
		{
			// Order matters: when the same file name appears in both folders, only the one from
			// the first folder is kept.
			string[] Dirs = new string[]{ "$SUPPORTDIR\\PythonScripts", "$SYSTEMDIR\\PythonScripts" };
			HashSet<string> FileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			for(int i = 0; i < Dirs.Length; ++i)
			{
				string Dir = INI.Read(null, Dirs[i], "");
				if (System.IO.Directory.Exists(Dir))
				{
					// Only *.py files directly inside the folder are listed, not those in
					// subfolders.
					List<string> Files = Directory.EnumerateFiles(Dir, "*.py").ToList();
					foreach(string Path in Files)
					{
						string Name = System.IO.Path.GetFileName(Path);
						// Duplicate check ignores case, so Foo.py and foo.py count as the same
						// script.
						if(!FileNames.Contains(Name))
						{
							// An empty name skips parsing in the constructor; the file is read
							// only when its Functions are first needed.
							PythonScript Scrp = new PythonScript("");
							Scrp.FilePath = Path;
							Scripts.Add(Scrp);
							FileNames.Add(Name);
						}
					}
				}
			}

			// Counts every script in the list, including entries added before this call.
			return (Scripts.Count > 0);
		}

		//======================================================================
		public string DestinationAndMessage
		{
			get
			{
				//  Destination & message as it should appear on the mailslot
				StringBuilder sb = new StringBuilder(256);
				// Values are joined with commas in row order; PythonArgument defaults Value to "",
				// so rows never added a value still produce a quoted empty argument.
				for (int i = 0; i < ArgValues.Count; ++i)
				{
					if (i > 0)
					{
						sb.Append(",");
					}

					string ArgVal = ArgValues[i].Value;
					if(string.IsNullOrEmpty(ArgVal))
					{
						ArgVal = "\"\"";
					}
					else if(-1 != ArgVal.IndexOfAny(new char[]{ ' ', '\t', '\r', '\n', ',' }))
					{
						// A value containing whitespace or a comma gets a quote added on each side
						// that lacks one, so a b becomes "a b" and "a b stays "a b" with one
						// closing quote added.
						bool StartsWithQuote = (ArgVal[0] == '"');
						bool EndsWithQuote = (ArgVal[ArgVal.Length - 1] == '"');

						if(!StartsWithQuote)
						{
							ArgVal = "\"" + ArgVal;
						}
						if(!EndsWithQuote)
						{
							ArgVal = ArgVal + "\"";
						}
					}

					sb.Append(ArgVal);
				}

				PythonScript Script = GetScript();
				PythonFunction Function = GetFunction();

				// Example: script calc, function add and values 1 and hello world give the
				// mailslot path followed by SPAWN calc add(1,"hello world"). Both lookups are
				// dereferenced directly, so a script and a function must be selected.
				return "\\\\.\\mailslot\\PythonEngine>>SPAWN " +
						Script.Name + " " +
						Function.Name + "(" + sb.ToString() + ")";
			}
		}

		//=================================================================================
		public bool IsEditable
		{
			get
			{
				PythonScript Script = null;
				PythonFunction Func = null;
				// Called without CreateInvalid, so this lookup never adds placeholder scripts or
				// functions.
				FindFunction(out Script, out Func);

				// False only when the preloaded message names a function that exists and takes
				// *varargs; in every other case, including no message, this returns true.
				if(Func != null && Func.VarArgs)
				{
					return false;
				}

				return true;
			}
		}

		//======================================================================
		bool FindFunction(out PythonScript ps, out PythonFunction pf, bool CreateInvalid = false)
		{
			ps = null;
			pf = null;

			// Script and function names are compared case-sensitively against the stored message.
			if(Message != null && !Message.IsEmpty())
			{
				ps = Scripts.FirstOrDefault(x => String.Compare(x.Name, Message.ScriptName) == 0);
				if(ps == null)
				{
					if(!CreateInvalid)
					{
						return false;
					}
					// Placeholder for a script that is not on disk: Invalid makes it show with a
					// leading *, and with no FilePath it parses to an empty function list.
					ps = new PythonScript(Message.ScriptName);
					ps.Invalid = true;
					Scripts.Add(ps);
				}

				pf = ps.Functions.FirstOrDefault(x => String.Compare(x.Name, Message.FunctionName) == 0);
				if(pf == null)
				{
					if(!CreateInvalid)
					{
						return false;
					}
					pf = new PythonFunction();
					pf.Name = Message.FunctionName;
					pf.Invalid = true;

					// One Unspecified argument per value in the message, named arg1, arg2 and so
					// on; three values give arg1 to arg3.
					for(int i = 0; i < Message.Arguments.Count; ++i)
					{
						string ArgName = String.Format("arg{0}", i + 1);
						PythonArgument PArg = new PythonArgument();
						PArg.Name = ArgName;
						PArg.ArgType = PythonArgType.Unspecified;
						pf.Arguments.Add(PArg);
					}
					ps.Functions.Add(pf);
				}
			}

			return (ps != null && pf != null);
		}

		//======================================================================
		private void PythonForm_Load(object sender, EventArgs e)
		{
			Loading = true;

			// Skipped when the caller already ran EnumerateScripts, so the folders are not scanned
			// twice.
			if(Scripts.Count == 0)
			{
				EnumerateScripts();
			}

			if(Message != null && !Message.IsEmpty())
			{
				PythonScript ps;
				PythonFunction pf;

				// CreateInvalid is true, so both out values are non-null here and the lookups
				// always get a selection.
				FindFunction(out ps, out pf, true);

				editScript.EditValue = ps;
				editFunction.EditValue = pf;

				// Rows are added before OnFunctionChanged so that, with FirstTime set, it keeps
				// these values while it trims or pads the rows to the function's argument count.
				for (int i = 0; i < Message.Arguments.Count; ++i)
				{
					string Val = Message.Arguments[i];
					PythonArgument NewArg = new PythonArgument();
					NewArg.Value = Val;
					ArgValues.Add(NewArg);
				}

				// Called explicitly because Loading suppresses the EditValueChanged handlers;
				// while Loading is set, OnScriptChanged does not reset the function selection to
				// the first item.
				OnScriptChanged();
				OnFunctionChanged(FirstTime: true);

				// Writes the message values onto the rows again; any value past the function's
				// argument count is dropped.
				for (int i = 0; i < Message.Arguments.Count; ++i)
				{
					string Val = Message.Arguments[i];
					if(i < ArgValues.Count)
					{
						ArgValues[i].Value = Val;
					}
				}
			}

			// Runs last so the stored size and position override any layout changes made while
			// loading.
			LoadSettings();
			Loading = false;
		}

		//======================================================================
		private void HandleSaveSettings(object sender, EventArgs e)
		{
			SaveSettings();
		}

		//======================================================================
		private void EditDescription_BeforeShowMenu(object sender, BeforeShowMenuEventArgs e)
		{
			// Emptying the items leaves the read-only description with no context menu entries.
			e.Menu.Items.Clear();
		}

		//======================================================================
		private void EditScript_EditValueChanged(object sender, EventArgs e)
		{
			// Changing the script resets the function to the first entry and clears all argument
			// values.
			if(Loading)
			{
				return;
			}

			OnScriptChanged();
			OnFunctionChanged();
		}

		//======================================================================
		private void EditFunction_EditValueChanged(object sender, EventArgs e)
		{
			if(Loading)
			{
				return;
			}

			OnFunctionChanged();
		}

		//======================================================================
		private void repositoryItemButtonEdit1_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
			ButtonEdit Edit = sender as ButtonEdit;
			// An empty cell passes "" as the starting value for the channel picker.
			string Initial = (Edit.EditValue == null ? "" : Edit.EditValue.ToString());

			//  Let the user select a display from Tool Window
			StringBuilder sb = new StringBuilder(256);
			const uint filter = 4;
			bool SolutionWinBC = INI.IsSolutionWinBC();
			// The picker writes into sb up to its capacity; only a return of 1 replaces the cell
			// value, so cancelling leaves the value as it was.
			if(1 == Displays.SelectChannelNameEx(Initial, sb, sb.Capacity, filter, SolutionWinBC, ""))
			{
				//  Update the grid and data source
				Edit.EditValue = sb.ToString();
			}
		}

		//======================================================================
		private void HandleFormClosing(object sender, FormClosingEventArgs e)
		{
			// Settings are kept only when the user closes the window, not when the application or
			// system closes it.
			if(e.CloseReason == CloseReason.UserClosing)
			{
				SaveSettings();
			}
		}

		//======================================================================
		private void EditScript_CustomDrawCell(object sender, DevExpress.XtraEditors.Popup.LookUpCustomDrawCellArgs e)
		{
			//  Let the text column to show on the drop-down match the Display Name (which may include *)
			PythonScript Script = e.RowKey as PythonScript;
			if(Script != null)
			{
				// Drop-down rows use DisplayName, so placeholders show with a leading *.
				e.DisplayText = Script.DisplayName;
			}
		}

		//======================================================================
		private void EditFunction_CustomDrawCell(object sender, DevExpress.XtraEditors.Popup.LookUpCustomDrawCellArgs e)
		{
			//  Let the text column to show on the drop-down match the Display Name (which may include *)
			PythonFunction Func = e.RowKey as PythonFunction;
			if(Func != null)
			{
				e.DisplayText = Func.DisplayName;
			}
		}

		//======================================================================
		private void EditFunction_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
		{
			PythonFunction PFunc = e.Value as PythonFunction;
			if(PFunc != null)
			{
				e.DisplayText = PFunc.DisplayName;
			}
		}

		//======================================================================
		private PythonScript GetScript()
		{
			return editScript.GetSelectedDataRow() as PythonScript;
		}

		//======================================================================
		private PythonFunction GetFunction()
		{
			return editFunction.GetSelectedDataRow() as PythonFunction;
		}

		//======================================================================
		private void LoadSettings()
		{
			// Nothing is applied until some instance has saved settings at least once.
			if(Settings == null)
			{
				return;
			}

			//  Restore Form Size and Position
			Location = Settings.Location;
			Width = Settings.Width;
			Height = Settings.Height;

			//  Restore SplitContainer Position
			splitContainerControl1.SplitterPosition = Settings.SplitterPosition;
		}

		//======================================================================
		private void SaveSettings()
		{
			// Created on first save, so the first resize, move or splitter drag of any instance
			// enables later restores.
			if(Settings == null)
			{
				Settings = new PythonFormSettings();
			}

			//  Save Form Size and Position
			Settings.Location = this.Location;
			Settings.Width = this.Width;
			Settings.Height = this.Height;

			//  Save SplitContainer Positions
			Settings.SplitterPosition = splitContainerControl1.SplitterPosition;
		}

		//======================================================================
		private void OnScriptChanged()
		{
			PythonScript Script = GetScript();
			if(Script != null)
			{
				Script.Parse();

				// Functions taking *varargs are left out of the choices, though the enable check
				// below counts every parsed function.
				editFunction.Properties.DataSource = (Script.Functions.Where(x => !x.VarArgs).ToList());
			}

			if(Script == null || Script.Functions.Count == 0)
			{
				editFunction.Enabled = false;
			}
			else
			{
				editFunction.Enabled = true;
				// Outside Load, the first function is selected, which in turn fires
				// EditFunction_EditValueChanged.
				if(!Loading)
				{
					editFunction.ItemIndex = 0;
				}
			}
		}

		//======================================================================
		private void OnFunctionChanged(bool FirstTime = false)
		{
			PythonFunction PFunc = GetFunction();

			string s = "";

			if(PFunc != null)
			{
				s = PFunc.Description;

				// Excess rows are cut in one RemoveRange; example: 3 rows and a 2-argument
				// function remove one row from index 2.
				while(ArgValues.Count > PFunc.Arguments.Count)
				{
					ArgValues.RemoveRange(PFunc.Arguments.Count, (ArgValues.Count - PFunc.Arguments.Count));
				}
				while(ArgValues.Count < PFunc.Arguments.Count)
				{
					ArgValues.Add(new PythonArgument());
				}

				// Names and types always come from the function, while existing Value strings stay
				// untouched here.
				for(int i = 0; i < PFunc.Arguments.Count; ++i)
				{
					ArgValues[i].Name = PFunc.Arguments[i].Name;
					ArgValues[i].ArgType = PFunc.Arguments[i].ArgType;
				}
			}
			else
			{
				ArgValues.Clear();
			}

			// Only the initial call from Load keeps values; every user-driven change blanks them.
			if(!FirstTime)
			{
				//  Clear any old values if called when user was using the form
				foreach(PythonArgument a in ArgValues)
				{
					a.Value = "";
				}
			}

			// Description may be null on placeholder functions, which leaves the previous text
			// shown.
			if(s != null)
			{
				editDescription.Lines = s.Split('\n');
			}

			// With no arguments the grid is disabled, so there is nothing to edit.
			gridControl1.Enabled = ArgValues.Count > 0;
			gridControl1.RefreshDataSource();
		}
	}

	//==========================================================
	public class PythonArgument
	{
		public string Name { get; set; }
		public PythonArgType ArgType { get; set; }
		public string Value { get; set; }

		//======================================================================
		public PythonArgument()
		{
			// Empty strings rather than null, so callers can read Name and Value without null
			// checks.
			Name = "";
			ArgType = PythonArgType.Unspecified;
			Value = "";
		}
	}

	//==========================================================
	public class PythonFunction
	{
		public List<PythonArgument> Arguments = new List<PythonArgument>();
		/// <summary>
		/// Set when any argument name contains *; such functions are hidden from the function list
		/// and make IsEditable false.
		/// </summary>
		public bool VarArgs = false;

		public string Name { get; set; }
		public bool Invalid = false;

		public string DisplayName
		{
			get
			{
				// A leading * marks a placeholder created from a message whose function was not
				// found in the script.
				return (!Invalid ? Name : "*" + Name);
			}
		}

		public string Description { get; set; }

		//======================================================================
		public static bool Parse(string Text, out PythonFunction pf)
		{
			pf = null;

			// Trace: def add(a:int, b:str="x"): becomes add(a:int, b:str="x" after the keyword and
			// the closing ): are stripped, giving name add and arguments a as Int and b as Str,
			// with the default cut off at =.
			try
			{
				//  def func(a:int, b:str, d:float):
				//  00   func(a:int, b:str, d:float):
				if(Text.Length < 4)
				{
					return false;
				}

				if(!Text.StartsWith("def"))
				{
					return false;
				}

				// Requires whitespace after def, so a name such as define is not mistaken for a
				// definition.
				if(!Char.IsWhiteSpace(Text[3]))
				{
					return false;
				}

				Text = Text.Substring(3).Trim();

				// The line must end exactly in ): after trailing space is trimmed, so a line with
				// a return annotation or a comment after the colon is not taken as a definition.
				if(!Text.EndsWith("):"))
				{
					return false;
				}

				Text = Text.Substring(0, Text.Length - 2);

				int pos1 = Text.IndexOf('(');
				// Zero rejects a line with no name before the parenthesis, and -1 a line with no
				// parenthesis at all.
				if(pos1 <= 0)
				{
					return false;
				}

				string Function = Text.Substring(0, pos1).Trim();
				Text = Text.Substring(pos1 + 1).Trim();

				string[] Args = null;
				List<PythonArgType> ArgTypes = new List<PythonArgType>();

				bool VarArgs = false;
				if(!string.IsNullOrEmpty(Text))
				{
					// Splitting on every comma means a default value that itself contains a comma
					// breaks the argument list.
					Args = Text.Split(',');
					for(int i = 0; i < Args.Length; ++i)
					{
						PythonArgType ArgType = PythonArgType.Unspecified;

						string temp = Args[i].Trim();

						int pos2 = temp.IndexOf(":");
						if(pos2 >= 0)
						{
							string ArgTypeName = temp.Substring(pos2 + 1).Trim();
							int pos3 = ArgTypeName.IndexOf("=");
							if(pos3 >= 0)
							{
								ArgTypeName = ArgTypeName.Substring(0, pos3).Trim();
							}

							if("bool" == ArgTypeName)
							{
								ArgType = PythonArgType.Bool;
							}
							else if("int" == ArgTypeName)
							{
								ArgType = PythonArgType.Int;
							}
							else if("float" == ArgTypeName)
							{
								ArgType = PythonArgType.Float;
							}
							else if("str" == ArgTypeName)
							{
								ArgType = PythonArgType.Str;
							}
							else
							{
								// Any annotation other than bool, int, float or str rejects the
								// whole definition, not only that argument.
								return false;
							}

							temp = temp.Substring(0, pos2).Trim();
						}

						//  Check for *varargs syntax
						if(temp.Length == 0)
						{
							// An empty slot, such as one left by a trailing comma, rejects the
							// definition.
							return false;
						}

						if(temp.Contains("*"))
						{
							VarArgs = true;
						}

						Args[i] = temp;
						ArgTypes.Add(ArgType);
					}
				}

				pf = new PythonFunction();
				pf.Name = Function;
				pf.VarArgs = VarArgs;
				if(Args != null)
				{
					for(int i = 0; i < Args.Length; ++i)
					{
						pf.Arguments.Add(new PythonArgument{	Name = Args[i],
																ArgType = ArgTypes[i]});
					}
				}
			}
			catch(Exception)
			{
				// Any exception during parsing is reported as a non-definition line.
				pf = null;
			}

			return (pf != null);
		}
	}

	//==========================================================
	public class PythonScript
	{
		public string FilePath;
		public bool Invalid = false;

		/// <summary>
		/// Null means not yet parsed; Parse sets it before reading, so it is never null after the
		/// first call.
		/// </summary>
		List<PythonFunction> _Functions = null;
		string _Name = "";

		public List<PythonFunction> Functions
		{
			get
			{
				if(_Functions == null)
				{
					Parse();
				}
				return _Functions;
			}
		}

		public string Name
		{
			get
			{
				// Falls back to the file name without extension when no explicit name was given.
				return (!string.IsNullOrEmpty(_Name) ? _Name : Path.GetFileNameWithoutExtension(FilePath));
			}
		}

		public string DisplayName
		{
			get
			{
				return (!Invalid ? Name : "*" + Name);
			}
		}

		//======================================================================
		public PythonScript(string Name = "")
		{
			// A named script is parsed at once; with no FilePath it gets an empty function list.
			if(!string.IsNullOrEmpty(Name))
			{
				_Name = Name;
				Parse();
			}
		}

		//======================================================================
		public void Parse()
		{
			// Later calls do nothing, so the file is read at most once per object.
			if(_Functions != null)
			{
				return;
			}

			_Functions = new List<PythonFunction>();

			if(!string.IsNullOrEmpty(FilePath))
			{
				try
				{
					string Description = "";
					PythonFunction pf;

					// Lines are only end-trimmed before matching, so a def with leading
					// indentation is not recognised and is treated as a non-comment line.
					var Lines = File.ReadLines(FilePath, Encoding.UTF8);
					foreach(var Line in Lines)
					{
						string temp = Line.TrimEnd();

						if(PythonFunction.Parse(temp, out pf))
						{
							pf.Description = Description;
							_Functions.Add(pf);
							Description = "";
						}
						else
						{
							temp = temp.TrimStart();
							// Consecutive # lines directly above a def become its description,
							// joined with \n and with only the # removed, so # Adds then # two
							// gives " Adds\n two"; blank lines between them keep the collected
							// text.
							if(temp.StartsWith("#"))
							{
								if(Description.Length > 0)
								{
									Description += "\n";
								}
								Description += temp.Substring(1);
							}
							else if(temp.Length > 0)
							{
								//  Clear description if a non-comment, non-definition
								//  line appears after a comment but before a definition line
								Description = "";
							}
						}
					}
				}
				catch(Exception)
				{
				}
			}
		}
	}
}
