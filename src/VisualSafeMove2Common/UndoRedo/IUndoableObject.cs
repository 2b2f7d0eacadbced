using System.Collections.Specialized;

namespace VisualSafeMove2Common.UndoRedo
{
    /// <summary>
    /// An object whose changes are recorded for undo and redo.
    /// </summary>
    public interface IUndoableObject
    {
        /// <summary>
        /// While true, no change of this object is recorded.
        /// </summary>
        bool IsUndoRedoSuspended { get; set; }

        void OnUndoRedoBegin(bool redo);

        void OnUndoRedoEnd(bool redo);
    }

    /// <summary>
    /// An item of an <see cref="UndoableNotificationList{T}"/> that is told when it is removed,
    /// and when undo or redo takes it out of the list or puts it back.
    /// </summary>
    public interface IUndoableCollectionItem
    {
        INotifyCollectionChanged ContainingCollection { get; set; }

        void OnUndoRedoRemovedFromCollection();

        void OnUndoRedoReInsertedIntoCollection();
    }

    /// <summary>
    /// Marks a property whose value <see cref="UndoableObjectBackup"/> keeps.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class UndoableAttribute : System.Attribute
    {
    }
}
