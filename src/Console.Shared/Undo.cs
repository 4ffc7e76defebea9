/*
 * Keeps an undo/redo history of edits in UndoManager, held as two lists of IUndoItem objects,
 * along with item types that replay property changes and list inserts, removals and replacements.
 * Callers push items through Add, or group several between BatchBegin and BatchEnd so they undo as
 * one step. UndoRedo takes the newest entry from one list, replays it and moves it onto the other.
 * Some items carry an associated manager whose own history steps in the same direction, which
 * makes composite undo work across managers. The manager also tracks the last saved entry to
 * answer IsDirty and to find unsaved changes for an object, and Remove purges an object's entries,
 * reverting those still on the undo list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTreeList;


namespace Console.Shared
{
	public class UndoManager
	{
		public event EventHandler Changed;
		public event UndoCalledEventHandler UndoCalled;
		/// <summary>
		/// Raises Changed with null event args, then repeats on Parent, so every manager up a chain
		/// of parents hears about a change made lower down.
		/// </summary>
		protected virtual void OnChanged()
		{
			Changed?.Invoke(this, null);
			Parent?.OnChanged();
		}

		public UndoManager Parent { get; set; }
		/// <summary>
		/// True only while UndoRedo is replaying an item; Add ignores items in that window so a
		/// replay does not record new history.
		/// </summary>
		public bool IsUndoing { get { return _IsUndoing; } }

		/// <summary>
		/// Empties both lists and forgets the saved marker, so IsDirty is false afterwards because
		/// both the top entry and the marker are null.
		/// </summary>
		public void Clear()
		{
			_ItemLastSaved = null;
			_UndoItems.Clear();
			_RedoItems.Clear();

			OnChanged();
		}



		/// <summary>
		/// A new edit makes everything on the redo list stale, so that list is cleared first. While
		/// a batch is open the item goes into the batch instead of onto the undo list. Null items
		/// and items that arrive during a replay are dropped.
		/// </summary>
		public void Add(IUndoItem Item)
		{
			if (Item == null || IsUndoing)
				return;

			_RedoItems.Clear();
			if (_batchItem == null)
				_UndoItems.Add(Item);
			else
				_batchItem.AddUndoItem(Item);

			OnChanged();
		}

		/// <summary>
		/// Both lists act as stacks whose last element is the newest entry.
		/// </summary>
		public List<IUndoItem> _UndoItems = new List<IUndoItem>();
		public List<IUndoItem> _RedoItems = new List<IUndoItem>();

		/// <summary>
		/// The batch opened by BatchBegin, or null when no batch is open; it is already on the undo
		/// list while it is being filled.
		/// </summary>
		private UndoItemBatch _batchItem;
		/// <summary>
		/// The undo entry that was on top when the document was last marked clean; null means the
		/// save happened with an empty undo list.
		/// </summary>
		private IUndoItem _ItemLastSaved;
		private bool _IsUndoing;


		/// <summary>
		/// Panels, group boxes and XtraPanels count as layout containers, so IsEditing stops
		/// climbing when it reaches one.
		/// </summary>
		private bool IsContainer(Control c)
		{
			if (c as Panel != null)
				return true;
			if (c as GroupBox != null)
				return true;
			if (c as DevExpress.XtraEditors.XtraPanel != null)
				return true;

			return false;
		}

		/// <summary>
		/// For a UserControl, climbs from its active control until it reaches a direct child of the
		/// control itself or of a container, then tests that control. A grid is tested through its
		/// main view and a tree list by whether an in-place editor is open. Null or any other type
		/// reports false.
		/// </summary>
		public bool IsEditing(object Editor)
		{
			if (Editor != null)
			{
				if (Editor is UserControl uc)
				{
					if (uc.ActiveControl == null)
						return false;

					Control c = uc.ActiveControl;
					while (c.Parent != null && c.Parent != uc && !IsContainer(c.Parent))
						c = c.Parent;

					Editor = c;
				}

				if (Editor is GridControl gc)
					Editor = gc.MainView;

				if (Editor is BaseView bv)
					return bv.IsEditing;

				if (Editor is TreeList tl)
					return tl.ActiveEditor != null;
			}

			return false;
		}

		/// <summary>
		/// Takes the last item of the source list and, only if its UndoRedo returns true, moves it
		/// to the other list and raises UndoCalled and Changed. An item that returns false stays
		/// where it was and raises nothing.
		/// </summary>
		public void UndoRedo(bool Undo, object Editor = null)
		{
			var list = Undo ? _UndoItems : _RedoItems;   // undo from undo list
			var listTo = Undo ? _RedoItems : _UndoItems;   // redo from redo list
			if (list.Count <= 0)
				return;

			// Set for the whole replay so that any Add made by the item is ignored; the finally
			// block clears the flag even if the item throws.
			_IsUndoing = true;

			try
			{
				int index = list.Count - 1;
				var item = list[index];

				if (item.UndoRedo(Undo))
				{
					list.RemoveAt(index);
					listTo.Add(item);

					FireUndoCalled(Undo, item);

					OnChanged();
				}
			}
			finally
			{
				_IsUndoing = false;
			}
		}

		public void FireUndoCalled(bool Undo, IUndoItem Item)
		{
			UndoCalled?.Invoke(Undo, Item);
		}

		/// <summary>
		/// Returns false while the given editor has an edit open. If an UndoItemNull built with
		/// bCanUndo false is on top of the undo list, undo is reported as unavailable, because its
		/// UndoRedo would return false and it would never leave the list.
		/// </summary>
		public bool CanUndoRedo(bool Undo, object Editor = null)
		{
			if (Editor != null && IsEditing(Editor))
				return false;

			int nItems = Undo ? _UndoItems.Count : _RedoItems.Count;

			if (Undo && nItems != 0)
			{
				if (_UndoItems.Last() is UndoItemNull item)
				{
					if (!item.CanUndo)
						nItems = 0;
				}
			}

			return (nItems > 0);
		}


		/// <summary>
		/// Puts an empty batch on the undo list at once, and later Add calls fill it until
		/// BatchEnd. It neither clears the redo list nor raises Changed; the first Add does both.
		/// CheckItems lets the batch answer ContainsObject.
		/// </summary>
		public void BatchBegin(bool CheckItems = false)
		{
			_batchItem = new UndoItemBatch(this, CheckItems);
			_UndoItems.Add(_batchItem);
		}

		/// <summary>
		/// Tidies the open batch. With no items it is taken off the undo list; with one item, that
		/// item replaces the batch at the end of the list; with two or more the batch stays. For
		/// example, a batch holding one property change ends as that plain change.
		/// </summary>
		public void BatchEnd()
		{
			if (_batchItem != null)
			{
				if (_batchItem.Items.Count == 0)
					_UndoItems.Remove(_batchItem);
				else if (1 == _batchItem.Items.Count)
				{
					_UndoItems.Remove(_batchItem);
					_UndoItems.Add(_batchItem.Items.First());
					_batchItem.Items.Clear();
				}
			}

			_batchItem = null;
		}


		/// <summary>
		/// Dirty means the top of the undo list is not the entry recorded at the last save, so
		/// undoing past the save point or adding new edits both make it dirty. Setting false
		/// records the current top as the save point; setting true only raises Changed.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				IUndoItem item = _UndoItems.Count == 0 ? null : _UndoItems.Last();
				return (item != _ItemLastSaved);
			}
			set
			{
				if (!value)
					_ItemLastSaved = _UndoItems.Count == 0 ? null : _UndoItems?.Last();


				OnChanged();
			}
		}

		public bool HasUndoFor(object o)
		{
			return GetUndoFor(o) != null;
		}

		/// <summary>
		/// Finds an unsaved change that touches o. If the saved entry is on the redo list, the
		/// history has been undone past the save, so the redo list is scanned from its end down to
		/// and including that entry. Otherwise the undo list is scanned newest-first and stops
		/// before the saved entry; when the marker is null the whole undo list is scanned. An item
		/// matches when its Object is o or, with CheckSubItems, when a composite's ContainsObject
		/// reports o.
		/// </summary>
		public IUndoItem GetUndoFor(object o, bool CheckSubItems = false)
		{
			if (o == null)
				return null;

			int index = _RedoItems.IndexOf(_ItemLastSaved);

			if (-1 != index)
			{
				for (int i = _RedoItems.Count - 1; i >= 0; i--)
				{
					var item = _RedoItems[i];
					if (CheckSubItems)
					{
						if (item is IUndoItemsObject io)
						{
							if (io.ContainsObject(o))
								return item;
						}
					}

					if ((item as IUndoItemObject)?.Object == o)
						return item;

					if (item == _ItemLastSaved)
						break;
				}
			}
			else
			{
				for (int i = _UndoItems.Count - 1; i >= 0; i--)
				{
					var item = _UndoItems[i];
					if (item == _ItemLastSaved)
						return null;

					if (CheckSubItems)
					{
						if (item is IUndoItemsObject io)
						{
							if (io.ContainsObject(o))
								return item;
						}
					}

					if ((item as IUndoItemObject)?.Object == o)
						return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Scans one list newest-first. Composite items drop their sub-entries for o and are
		/// themselves dropped once they have no sub-items left. Items whose Object is o are
		/// dropped, and on the undo list they are undone first so the object returns to its state
		/// before the edit. If the saved marker is dropped, it moves to the new top of the undo
		/// list.
		/// </summary>
		private bool Remove(object o, bool bUndo)
		{
			bool bRemoved = false;
			var list = bUndo ? _UndoItems : _RedoItems;

			var listRemove = new List<IUndoItem>(list.Count);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				var item = list[i];

				if (item is IUndoItemsObject iuio)
				{
					if (iuio.RemoveObject(o, bUndo))
						bRemoved = true;

					if (iuio.SubItems.Length == 0)
						listRemove.Add(item);
				}

				if (item is IUndoItemObject iuo)
				{
					if (iuo.Object == o)
					{
						if (bUndo)
							iuo.UndoRedo(bUndo);
						listRemove.Add(item);
					}
				}
			}

			if (listRemove.Count > 0)
				bRemoved = true;

			foreach (var item in listRemove)
			{
				list.Remove(item);
				if (bUndo && _ItemLastSaved == item)
					_ItemLastSaved = list.Count > 0 ? _UndoItems.Last() : null;
			}

			return bRemoved;
		}

		/// <summary>
		/// Purges o from both lists; only the result of the undo-list pass decides whether Changed
		/// is raised.
		/// </summary>
		public void Remove(object o)
		{
			bool bRemoved = Remove(o, true);
			Remove(o, false);

			if (bRemoved)
				OnChanged();
		}
	}


	/// <summary>
	/// Records one property change by name and replays it through reflection. A missing property is
	/// skipped and any exception from the setter is swallowed, so UndoRedo returns true in every
	/// case. When both an associated manager and an item are given, the item is added to that
	/// manager, and each replay of this change then steps that manager once in the same direction.
	/// </summary>
	public class UndoPropertyChange : IUndoItemObject
	{
		public UndoPropertyChange(object Object, string PropertyName, object OldValue, object NewValue, UndoManager managerAssoc = null, IUndoItem itemAssoc = null)
		{
			_Object = Object;
			_PropertyName = PropertyName;
			_OldValue = OldValue;
			_NewValue = NewValue;
			if (managerAssoc != null && itemAssoc != null)
			{
				_managerAssoc = managerAssoc;
				_managerAssoc?.Add(itemAssoc);
			}
		}

		public object _Object;
		public object Object { get => _Object; }

		private string _PropertyName;
		public string PropertyName { get => _PropertyName; }

		private object _OldValue;
		public object OldValue { get => _OldValue; }

		private object _NewValue;
		public object NewValue { get => _NewValue; }

		public virtual bool UndoRedo(bool Undo)
		{
			object value = Undo ? _OldValue : _NewValue;

			// Looked up on the runtime type at every replay, so the name must match a public
			// property of the actual object.
			PropertyInfo pi = _Object.GetType().GetProperty(_PropertyName);
			if (pi != null)
			{
				try
				{
					pi.SetValue(_Object, value, null);
				}
				catch (Exception) { }
			}

			//	may not have gone through undomanager
			_managerAssoc?.UndoRedo(Undo);

			return true;
		}

		//	composite undo
		UndoManager _managerAssoc;
	}

	/// <summary>
	/// Pairs a property change with the selection shown in an editor. The base records the value of
	/// PropertyName read from the old and new selected objects, while the editor's EditProperty is
	/// set back to the whole selected object. For example, undoing a change from selection A to B
	/// sets Object.PropertyName to A's PropertyName value and Edit.EditProperty to A. A null
	/// selection gives the base a null value.
	/// </summary>
	public class UndoComboBoxPropertyChange : UndoPropertyChange
	{
		public UndoComboBoxPropertyChange(object Edit, string EditProperty, object Object, string PropertyName, object OldValue, object NewValue, UndoManager managerAssoc = null, IUndoItem itemAssoc = null)
			: base(Object, PropertyName, OldValue?.GetType().GetProperty(PropertyName).GetValue(OldValue),
				  NewValue?.GetType().GetProperty(PropertyName).GetValue(NewValue), managerAssoc, itemAssoc)
		{
			_edit = Edit;
			_editProperty = EditProperty;
			_oldValue = OldValue;
			_newValue = NewValue;
		}

		private object _edit;
		public object Edit { get => _edit; }


		private string _editProperty;
		public object EditProperty { get => _editProperty; }

		/// <summary>
		/// OldValue and NewValue here hide the base properties and return the whole selected
		/// objects, not the values extracted from them.
		/// </summary>
		private object _oldValue;
		public object OldValue { get => _oldValue; }

		private object _newValue;
		public object NewValue { get => _newValue; }

		/// <summary>
		/// The base replay, including any step of the associated manager, runs before the editor
		/// property is set.
		/// </summary>
		public override bool UndoRedo(bool Undo)
		{
			base.UndoRedo(Undo);

			object value = Undo ? _oldValue : _newValue;

			PropertyInfo pi = _edit.GetType().GetProperty(_editProperty);
			if (pi != null)
			{
				try
				{
					pi.SetValue(_edit, value);
				}
				catch (Exception) { }
			}

			return true;
		}
	}


	/// <summary>
	/// Groups property changes, optionally tagged with one owning object, and replays all of them
	/// in the order they were added for both undo and redo. Each sub-change runs inside its own try
	/// block, so an exception from one does not stop the others.
	/// </summary>
	public class UndoPropertyChangeMany : IUndoItemObject, IUndoItemsObject
	{
		private object _Object;
		object IUndoItemObject.Object { get => _Object; }

		public UndoPropertyChangeMany(object oItem = null)
		{
			_Object = oItem;
		}

		private List<UndoPropertyChange> _List = new List<UndoPropertyChange>();

		public void Add(object Object, string PropertyName, object OldValue, object NewValue)
		{
			_List.Add(new UndoPropertyChange(Object, PropertyName, OldValue, NewValue));
		}

		public bool ContainsObject(object Object)
		{
			foreach (var item in _List)
			{
				if (item.Object == Object)
					return true;
			}

			return false;
		}

		public bool UndoRedo(bool Undo)
		{
			foreach (var item in _List)
			{
				try
				{
					item.UndoRedo(Undo);
				}
				catch (Exception) { }
			}

			return true;
		}

		/// <summary>
		/// Drops the sub-changes for o, restoring their old values first when bUndo is set. The
		/// manager drops the whole group once SubItems comes back empty.
		/// </summary>
		public bool RemoveObject(object o, bool bUndo)
		{
			var listRemove = _List.FindAll(x => x.Object == o);

			foreach (var item in listRemove)
			{
				if (bUndo)
					item.UndoRedo(true);

				_List.Remove(item);
			}

			return (listRemove.Count > 0);
		}

		public IUndoItem[] SubItems { get { return _List.ToArray(); } }
	}

	/// <summary>
	/// Swaps one element of a list in place. Undo finds the new item and puts the old one at its
	/// index; redo does the reverse. The item being replaced must be found by IndexOf.
	/// </summary>
	public class UndoListReplaceItem<T> : IUndoItem
	{
		private BindingListEx<T> _List;
		private T _OldItem;
		private T _NewItem;


		public UndoListReplaceItem(BindingListEx<T> List, T OldItem, T NewItem)
		{
			_List = List;
			_OldItem = OldItem;
			_NewItem = NewItem;
		}

		public bool UndoRedo(bool Undo)
		{
			T oldItem = Undo ? _NewItem : _OldItem;
			T newItem = Undo ? _OldItem : _NewItem;

			int index = _List.IndexOf(oldItem);
			_List[index] = newItem;

			return true;
		}
	}

	/// <summary>
	/// Captures the list's current contents and the replacement contents at construction; each
	/// replay clears the list and refills it one Add at a time.
	/// </summary>
	public class UndoListReplace<T> : IUndoItem
	{
		public UndoListReplace(BindingListEx<T> List, IEnumerable<T> NewList)
		{
			_List = List;

			_OldList = new List<T>();
			_OldList.AddRange(List);

			_NewList = new List<T>();
			_NewList.AddRange(NewList);
		}

		private BindingListEx<T> _List;
		private List<T> _OldList;
		private List<T> _NewList;

		public bool UndoRedo(bool Undo)
		{
			List<T> thelist = Undo ? _OldList : _NewList;
			_List.Clear();
			foreach (T t in thelist)
				_List.Add(t);

			return true;
		}
	}


	/// <summary>
	/// Items pair each element with its index. For a removal the pairs are sorted by descending
	/// index, so removing from first to last never shifts an index still to be used, and inserting
	/// from last to first restores them in ascending order. For example, removed indexes 2 and 5
	/// sort to 5, 2; undo then inserts at 2 and then at 5, rebuilding the original positions. For
	/// an add, the list is used in the order it was given.
	/// </summary>
	public class UndoListAddRemoveMany<T> : IUndoItemObject
	{
		private IList<T> _List;
		private bool _Add;
		private List<KeyValuePair<T, int>> _Items;
		private object _Object;
		object IUndoItemObject.Object { get => _Object; }

		public UndoListAddRemoveMany(IList<T> List, bool Add, List<KeyValuePair<T, int>> Items, object oItem = null)
		{
			_Object = oItem;
			_List = List;
			_Add = Add;
			if (Add)
				_Items = Items;
			else
			{
				_Items = Clonable.Clone(Items);
				_Items.Sort((x, y) => (y.Value - x.Value));
			}
		}

		public bool UndoRedo(bool Undo)
		{
			if ((_Add && !Undo) || (!_Add && Undo))
			{
				for (int i = _Items.Count - 1; i >= 0; i--)
					_List.Insert(_Items[i].Value, _Items[i].Key);
			}
			else
			{
				for (int i = 0; i < _Items.Count; i++)
					_List.RemoveAt(_Items[i].Value);
			}

			return true;
		}
	}


	/// <summary>
	/// For a removal the index is captured in the constructor, so the item must be built before the
	/// element leaves the list; if the element is not found, the index is -1 and undo appends it.
	/// Re-inserting clamps the index to the current count; for example, index 7 in a 4-element list
	/// inserts at 4. The opposite direction removes the element by value.
	/// </summary>
	public class UndoListAddRemove<T> : IUndoItem
	{
		private IList<T> _List;
		private bool _Add;
		private T _Item;
		private int _Index;

		public UndoListAddRemove(IList<T> List, bool Add, T Item, int Index = -1)
		{
			_List = List;
			_Add = Add;
			_Item = Item;

			if (!_Add)
				_Index = _List.IndexOf(_Item);
			else
				_Index = Index;
		}

		public bool UndoRedo(bool Undo)
		{
			if ((_Add && !Undo) || (!_Add && Undo))
			{
				if (_Index < 0)
					_List.Add(_Item);
				else
				{
					int index = _Index;
					if (index > _List.Count)
						index = _List.Count;

					_List.Insert(index, _Item);
				}
			}
			else
				_List.Remove(_Item);

			return true;
		}
	}


	/// <summary>
	/// Does the same add/remove replay as UndoListAddRemove but without clamping the index. It also
	/// takes an optional associated manager, which receives itemAssoc at construction and is
	/// stepped once on each replay. Object exposes the element.
	/// </summary>
	public class UndoListAddRemoveAssoc<T> : IUndoItemObject
	{
		private IList<T> _List;
		private bool _Add;
		private T _Item;
		private int _Index;
		private UndoManager _managerAssoc;

		public UndoListAddRemoveAssoc(IList<T> List, bool Add, T Item, UndoManager managerAssoc, IUndoItem itemAssoc, int Index = -1)
		{
			_List = List;
			_Add = Add;
			_Item = Item;
			_managerAssoc = managerAssoc;

			if (!_Add)
				_Index = _List.IndexOf(_Item);
			else
				_Index = Index;

			if (managerAssoc != null && itemAssoc != null)
			{
				_managerAssoc = managerAssoc;
				_managerAssoc?.Add(itemAssoc);
			}
		}

		public bool UndoRedo(bool Undo)
		{
			if ((_Add && !Undo) || (!_Add && Undo))
			{
				if (_Index < 0)
					_List.Add(_Item);
				else
					_List.Insert(_Index, _Item);
			}
			else
				_List.Remove(_Item);

			//	may not have gone through undomanager
			_managerAssoc?.UndoRedo(Undo);

			return true;
		}

		public object Object { get { return _Item; } }

		public bool IsAdd()
		{
			return _Add;
		}

		object IUndoItemObject.Object { get => _Item; }
	}

	/// <summary>
	/// Holds the items added during one BatchBegin/BatchEnd span, in arrival order. Undo replays
	/// them newest-first and redo oldest-first, raising the manager's UndoCalled for each item, and
	/// the batch reports success in every case.
	/// </summary>
	public class UndoItemBatch : IUndoItem, IUndoItemsObject
	{
		private Queue<IUndoItem> _items = new Queue<IUndoItem>();
		private UndoManager _UndoManager;
		private bool _CheckSubItems;

		public UndoItemBatch(UndoManager UndoManager, bool CheckSubItems = false)
		{
			_UndoManager = UndoManager;
			_CheckSubItems = CheckSubItems;
		}

		public void AddUndoItem(IUndoItem item)
		{
			_items.Enqueue(item);
		}

		#region IUndoItem Members

		public bool UndoRedo(bool Undo)
		{
			if (Undo)
			{
				foreach (IUndoItem item in _items.Reverse())
				{
					item.UndoRedo(Undo);
					_UndoManager.FireUndoCalled(Undo, item);
				}
			}
			else
			{
				foreach (IUndoItem item in _items)
				{
					item.UndoRedo(Undo);
					_UndoManager.FireUndoCalled(Undo, item);
				}
			}

			return true;
		}

		public Queue<IUndoItem> Items { get { return _items; } }

		/// <summary>
		/// Answers only when the batch was created with CheckItems; otherwise GetUndoFor never
		/// matches an item inside it.
		/// </summary>
		public bool ContainsObject(object Object)
		{
			if (!_CheckSubItems)
				return false;

			foreach (var item in _items)
			{
				if (item is IUndoItemObject iuio)
				{
					if (Object == iuio.Object)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the queue without the listed items, keeping the rest in their original order.
		/// </summary>
		public void Remove(List<IUndoItem> listRemove)
		{
			if (listRemove == null || listRemove.Count == 0)
				return;

			var itemsOld = new Queue<IUndoItem>(_items);
			_items.Clear();

			foreach (var item in itemsOld)
			{
				if (listRemove.Contains(item) == false)
					_items.Enqueue(item);
			}
		}

		/// <summary>
		/// Visits the items newest-first. Composites purge o internally; direct items for o are
		/// undone first when bUndo is set, then taken out of the queue.
		/// </summary>
		public bool RemoveObject(object o, bool bUndo)
		{
			bool bRemoved = false;
			var listRemove = new List<IUndoItem>();

			foreach (var item in _items.Reverse())
			{
				if (item is IUndoItemsObject iuiothis)
				{
					if (iuiothis.RemoveObject(o, bUndo))
						bRemoved = true;
				}

				if (item is IUndoItemObject iuio)
				{
					if (o == iuio.Object)
					{
						if (bUndo)
							iuio.UndoRedo(bUndo);
						listRemove.Add(item);
						bRemoved = true;
					}
				}
			}

			Remove(listRemove);

			return bRemoved;
		}

		IUndoItem[] IUndoItemsObject.SubItems { get { return _items.ToArray(); } }

		#endregion
	}

	/// <summary>
	/// A marker entry that does nothing itself beyond stepping an associated manager. Its UndoRedo
	/// returns CanUndo, so an entry built with bCanUndo false never leaves the undo list, and
	/// CanUndoRedo reports nothing to undo while it is on top.
	/// </summary>
	public class UndoItemNull : IUndoItemObject
	{
		private object _Object;
		private UndoManager _Assoc;

		public bool CanUndo { get { return _CanUndo; } }
		private bool _CanUndo = true;

		public UndoItemNull(bool bCanUndo = true, object Object = null, UndoManager Assoc = null, IUndoItem AssocItem = null)
		{
			_CanUndo = bCanUndo;
			_Object = Object;

			if (Assoc != null && AssocItem != null)
			{
				_Assoc = Assoc;
				_Assoc.Add(AssocItem);
			}
		}

		public bool UndoRedo(bool Undo)
		{
			_Assoc?.UndoRedo(Undo);

			return CanUndo;
		}

		object IUndoItemObject.Object { get => _Object; }
	}
}
