/*
 * Lists the kinds of value a Python argument can take; Unspecified is zero, the default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace Console
{
	public enum PythonArgType
	{
		Unspecified,
		Bool,
		Int,
		Float,
		Str
	}
}
