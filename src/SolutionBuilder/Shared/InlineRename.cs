/*
 * Renames UI items in place by laying a TextEdit over the item's caption. InlineRenameBase owns
 * the editor. BeginRename stores the target, has the subclass add the editor to a parent control,
 * places it over the caption and selects its text. Return commits the new name, Escape discards
 * it, and losing focus commits it and detaches the editor. The subclasses for tab pages, MDI tab
 * pages, dock panels and forms each supply the parent control, the caption bounds and the text
 * property.
 */
using System;
using DevExpress.XtraEditors;
using DevExpress.XtraTabbedMdi;
using DevExpress.XtraTab;
using System.Reflection;
using DevExpress.XtraBars.Docking;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTab.ViewInfo;
using DevExpress.LookAndFeel;

namespace Console.Shared
{
   public abstract class InlineRenameBase<T>
   {
      internal TextEdit renameEditor;
      protected T Object;
      public InlineRenameBase()
      {
         renameEditor = new TextEdit();
         renameEditor.Visible = false;
         renameEditor.BackColor = LookAndFeelHelper.GetSystemColor(UserLookAndFeel.Default.ActiveLookAndFeel, System.Drawing.SystemColors.Control);
         renameEditor.Leave += new System.EventHandler(Edit_Leave);
         renameEditor.KeyDown += new KeyEventHandler(Edit_KeyDown);
      }

      /// <summary>
      /// AttachEdit must run before GetBounds, because the bounds are measured in the coordinates
      /// of the parent chosen there. Returns false, without loading the text, when the bounds are
      /// empty.
      /// </summary>
      public bool BeginRename(T Object)
      {
         this.Object = Object;
         AttachEdit();
         renameEditor.Visible = true;
         renameEditor.Bounds = GetBounds();
         if (renameEditor.Bounds.IsEmpty) return false;
         renameEditor.Text = Text;
         renameEditor.Select();
         renameEditor.SelectAll();
         renameEditor.BringToFront();
         return true;
      }

      public event EventHandler Renamed;

      protected abstract void AttachEdit();
      protected abstract Rectangle GetBounds();
      protected abstract String Text { get; set; }
      /// <summary>
      /// Subclasses may reject a new name; by default any name that is not blank is accepted.
      /// </summary>
      protected virtual Boolean Validate(String NewName) => true;

      private void Edit_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.KeyData == Keys.Return)
         {
            Rename();
            renameEditor.Text = string.Empty;
            renameEditor.Visible = false;
         }
         else if (e.KeyData == Keys.Escape)
         {
            // The text is cleared before hiding, so a later Leave finds it blank and Rename keeps
            // the old name.
            renameEditor.Text = string.Empty;
            renameEditor.Visible = false;
         }
      }

      private void Edit_Leave(object sender, System.EventArgs e)
      {
         Rename();
         renameEditor.Visible = false;
         renameEditor.Text = string.Empty;
         renameEditor.Parent = null;
      }

      void Rename()
      {
         // Blank or whitespace-only text, or a name rejected by Validate, leaves the caption as it
         // was and raises no event.
         if (string.IsNullOrWhiteSpace(renameEditor.Text)) { return; }
         if (!Validate(renameEditor.Text)) { return; }
         Text = renameEditor.Text;
         // Renamed is raised with the renamed item as sender and null event arguments.
         if (Object != null && Renamed != null) { Renamed(Object, null); }
      }
   }

   public class TabPageRename : InlineRenameBase<XtraTabPage>
   {
      protected override void AttachEdit()
      {
         Object.Parent.Controls.Add(renameEditor);
      }
      protected override Rectangle GetBounds()
      {
         // The header rectangle comes from the page's non-public PageViewInfo property via
         // reflection. It is inset 2 pixels on the left, right and top, with the bottom unchanged:
         // 100x20 at (10,0) becomes 96x18 at (12,2).
         BaseTabPageViewInfo pageViewInfo = (Object.GetType().GetProperty("PageViewInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object, null) as BaseTabPageViewInfo);
         var bounds = pageViewInfo.Bounds;
         bounds.X += 2;
         bounds.Y += 2;
         bounds.Width -= 4;
         bounds.Height -= 2;
         return bounds;
      }

      protected override string Text
      {
         get { return Object.Text; }
         set { Object.Text = value; }
      }
   }

   public class MdiTabPageRename : InlineRenameBase<XtraMdiTabPage>
   {
      protected override void AttachEdit()
      {
         Object.TabControl.OwnerControl.Parent.Controls.Add(renameEditor);
      }
      /// <summary>
      /// Finds this page among the visible headers and converts its bounds from the owner control's
      /// coordinates to the client coordinates of the owner's parent, where the editor sits. A page
      /// without a visible header gives an empty rectangle, so BeginRename returns false.
      /// </summary>
      protected override Rectangle GetBounds()
      {
         foreach (BaseTabPageViewInfo page in Object.TabControl.ViewInfo.HeaderInfo.VisiblePages)
         {
            if (page.Page == Object)
            {
               var control = Object.TabControl.OwnerControl;
               var pt = control.Parent.PointToScreen(new Point(control.Location.X, control.Location.Y));
               var r = page.Bounds;
               r.Offset(pt);
               r = control.Parent.RectangleToClient(r);
               return r;
            }
         }
         return new Rectangle(0, 0, 0, 0);
      }

      protected override string Text
      {
         get { return Object.Text; }
         set { Object.Text = value; }
      }
   }

   public class DockPanelRename : InlineRenameBase<DockPanel>
   {
      /// <summary>
      /// The control the editor was added to, kept so GetBounds can measure the panel's offset from
      /// it.
      /// </summary>
      Control Parent;
      protected override void AttachEdit()
      {
         Parent = Object.Parent;
         if (Object.Dock != DockingStyle.Float)
         {
            // A docked panel may sit inside container DockPanels, so the editor goes onto the
            // first ancestor that is not a DockPanel. A floating panel uses its direct parent.
            while (Parent is DockPanel) { Parent = Parent.Parent; }
         }
         Parent.Controls.Add(renameEditor);
      }

      protected override Rectangle GetBounds()
      {
         // A fixed 100x24 box, 4 pixels in from the panel's corner. For a docked panel, the
         // panel's screen offset from the parent is added: a panel at screen (300,200) in a parent
         // at (100,50) gives (204,154).
         var r = new Rectangle(4, 4, 100, 24);
         if (Object.Dock == DockingStyle.Float)
         {
            r.Offset(Object.Location);
         }
         else
         {
            var ulp = Parent.PointToScreen(new Point(0, 0));
            var ul = Object.PointToScreen(new Point(0, 0));
            r.Y += ul.Y - ulp.Y;
            r.X += ul.X - ulp.X;
         }

         return r;
      }

      protected override string Text
      {
         get { return Object.Text; }
         set { Object.Text = value; }
      }
   }

   public class XtraFormRename : InlineRenameBase<XtraForm>
   {
      protected override void AttachEdit()
      {
         Object.Parent.Controls.Add(renameEditor);
      }

      protected override Rectangle GetBounds()
      {
         // The same fixed box, offset by the form's location within its parent.
         var r = new Rectangle(4, 4, 100, 24);
         r.Offset(Object.Location);
         return r;
      }

      protected override string Text
      {
         get { return Object.Text; }
         set { Object.Text = value; }
      }
   }
}
