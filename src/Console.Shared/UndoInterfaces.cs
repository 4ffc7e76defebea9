/*
 * Contracts for undo: an item undoes or redoes itself through UndoRedo(true or false) and reports
 * success, may expose the object it concerns, and a group lists its sub-items and can find or drop
 * those tied to an object.
 */
namespace Console.Shared
{
    public delegate void UndoCalledEventHandler(bool Undo, IUndoItem Item);

    public interface IUndoItem
    {
        bool UndoRedo(bool Undo);
    }

    public interface IUndoItemObject : IUndoItem
    {
        object Object { get; }
    }

    public interface IUndoItemsObject
    {
        IUndoItem[] SubItems { get; }
        bool ContainsObject(object Object);
        bool RemoveObject(object Object, bool Dispose);
    }
}
