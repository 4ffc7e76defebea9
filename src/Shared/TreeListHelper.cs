/*
 * Mouse handler for a multi-select TreeList: a plain left click on a node while several are
 * selected deselects all others, leaving only the clicked node. Clicks with Ctrl or Shift, or on
 * empty space, leave the selection alone.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using System.Collections.Generic;
using System.Windows.Forms;
namespace Console.Shared
{
    public class TreeListHelper
    {
      public static void FixMultiSelect(object sender, MouseEventArgs e)
      {
         if (MouseButtons.Left == e.Button)
         {
            // Modifier keys are read from the current keyboard state, not from the event.
            bool ControlKey = ((Control.ModifierKeys & Keys.Control) != 0);
            bool ShiftKey = ((Control.ModifierKeys & Keys.Shift) != 0);
            if (!ControlKey && !ShiftKey)
            {

               TreeList treeList = sender as TreeList;
               if (treeList.Selection.Count > 1)
               {

                  // find the node you clicked on
                  TreeListHitInfo hi = treeList.CalcHitInfo(e.Location);
                  TreeListNode nodeClickedOn = hi.Node;
                  if (nodeClickedOn != null)
                  {
                     // build a list of everything you click on
                     List<TreeListNode> UnSel = new List<TreeListNode>();

                     // add all selected nodes to a list
                     foreach (TreeListNode node in treeList.Selection)
                     {
                        if (node != nodeClickedOn)
                        {
                           UnSel.Add(node);
                        }
                     }

                     // Nodes are gathered first and deselected afterwards, because changing
                     // Selected while enumerating Selection would alter the collection being
                     // walked.
                     foreach (TreeListNode node in UnSel)
                     {
                        node.Selected = false;
                     }
                  }
               }
            }
         }
      }
   }
}
