/*
 * Binding list that raises BeforeRemove while the item is still at its index, and lets callers
 * raise ListChanged directly.
 */
using System;
using System.ComponentModel;

namespace Console.Shared
{
   public class BindingListEx<T> : BindingList<T>, IBindingListEx
   {
      public BindingListEx() : base() { }

      public event EventHandler<ListChangedEventArgs> BeforeRemove;

      protected override void RemoveItem(int index)
      {
         if (BeforeRemove != null)
         {
            // The args carry ItemDeleted and the index about to be removed.
            BeforeRemove(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
         }

         base.RemoveItem(index);
      }

      public void FireListChanged(ListChangedEventArgs args)
      {
         OnListChanged(args);
      }
   }
}
