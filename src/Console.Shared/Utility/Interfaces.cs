/*
 * Declares small contracts: automation support with an editable APID string and a parent link, a
 * list that raises BeforeRemove, and a target that accepts a circuit id.
 */
using System;
using System.Windows.Forms;
using Console.Shared;
using Console;

namespace Console.Shared
{
    public interface IAutomationSupport
    {
        [ConsoleBrowsable(true, false)]
        [DisplayNameLocalized(typeof(Resources), "APID")]
        [DescriptionLocalized(typeof(Resources), "APID_DESC")]
        string APID { get; set; }

        IAutomationSupport AutomationParent { get; set; }

    } //interface IAutomationSupport


    public interface IBindingListEx
    {
        event EventHandler<System.ComponentModel.ListChangedEventArgs> BeforeRemove;
    }

    public interface ICircuitSelect
    {
        void SetCircuit(string CirID);
    }

}
