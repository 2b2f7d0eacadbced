using RobotStudio.API.Core;

namespace VisualSafeMove2Common.UndoRedo
{
    public static class UndoableObjectExtensions
    {
        /// <summary>
        /// Records the change: in the open <see cref="UndoRedoScope"/>, or as a step of its own
        /// when none is open. Nothing is recorded while the object is suspended, or while a step
        /// is undone or redone.
        /// </summary>
        public static void AddUndoChange(this IUndoableObject obj, IUndoChange change)
        {
            if (obj.IsUndoRedoSuspended || UndoHistory.IsRecordingSuspended)
            {
                return;
            }
            if (!UndoRedoScope.TryAdd(change))
            {
                UndoHistory.AddStep(change.GetType().Name, new[] { change }, true);
            }
        }

        /// <summary>
        /// Records the values of the object's [Undoable] properties as a step of the given name,
        /// or as part of the open step, while depth is above 0; depth is counted down.
        /// </summary>
        public static void Backup(this IUndoableObject obj, ref int depth, string name)
        {
            if (depth <= 0)
            {
                return;
            }
            depth--;
            using (new UndoRedoScope(name, true))
            {
                obj.AddUndoChange(new UndoableObjectBackup(obj));
            }
        }
    }
}
