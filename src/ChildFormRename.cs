/*
 * Lets the rename form read and write the DisplayName of the ChildForm held in Object.
 */
using System;
using System.Windows.Forms;
using Console.Shared;

namespace Console
{
    public class ChildFormRename : XtraFormRename
    {

        protected override string Text
        {
            get { return (Object as ChildForm).DisplayName; }
            set { (Object as ChildForm).DisplayName = value;  }
        }


    }
}
