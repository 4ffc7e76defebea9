using Console.Shared;
using DevExpress.XtraBars;
using System;
using System.ComponentModel.Design;
using System.Runtime.ConstrainedExecution;

namespace Console.Shared
{
   /// <summary>
   ///  This is combination hotfix:
   ///  Exceptions like formatting type change (just after OnFocusIn on some stragange events, leads to update failure sinec it was started by BarManager, not this)
   /// 
   ///  Context: DevExpress XtraSpellCHecker under some rare circumstances results in repeated exceptions
   ///  System.InvalidOperationException: Change in toolbar formatting type. Only Bars of the same type could be placed on the one toolbar.
   ///  During formatting. ... XtraSpellCHecker Performer.CLearFormatHelpers
   ///  
   ///  this appears to  be incested in whatever call .NET processes finally
   ///  
   ///  Workaround BarManager.Reix() Which is called by above in its error handler seems to cause inifnite loop in one case
   ///  the best stab I got at cleaning this up appears to be working. 
   /// 
   /// 
   /// </summary>
   public class BarManagerEx : BarManager 
   {
      private BarManagerProperties m_prop;
      BarAndDockingController m_controller = new BarAndDockingController();

      public BarManagerEx(System.ComponentModel.IContainer container)
         : base(container)
      {
         // This constructor builds its properties on its own m_controller, while the parameterless
         // one uses GetController().
         m_prop = new BarManagerProperties(m_controller);
      }
      public BarManagerEx()
      {
         m_prop = new BarManagerProperties(this.GetController());
      }
      /// <summary>
      /// The base class gets the properties built in the constructor, not its own default ones.
      /// </summary>
      protected override BarManagerProperties GetProperties()
      {
         return m_prop;
      }

      /// <summary>
      /// This is an empty update block. Whatever BarManager does at EndUpdate runs once, with no
      /// other changes in between.
      /// </summary>
      public void RefreshBars()
      {
         BeginUpdate();
         EndUpdate();
      }
   }
}
