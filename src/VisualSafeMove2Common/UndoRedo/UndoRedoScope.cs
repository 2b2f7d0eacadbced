using System;
using System.Collections.Generic;
using RobotStudio.API.Core;

namespace VisualSafeMove2Common.UndoRedo
{
    /// <summary>
    /// Groups the changes recorded while it is open into one named step of the undo history. A
    /// scope opened inside another joins it, so the outermost scope makes the step.
    /// </summary>
    public sealed class UndoRedoScope : IDisposable
    {
        [ThreadStatic]
        private static UndoRedoScope current;

        private readonly UndoRedoScope outer;
        private readonly string name;
        private readonly bool enableRedo;
        private readonly List<IUndoChange> changes = new List<IUndoChange>();

        public UndoRedoScope(string name, bool enableRedo)
        {
            this.name = name;
            this.enableRedo = enableRedo;
            outer = current;
            current = this;
        }

        /// <summary>
        /// Adds the change to the outermost open scope; false when no scope is open.
        /// </summary>
        internal static bool TryAdd(IUndoChange change)
        {
            if (current == null)
            {
                return false;
            }
            var outermost = current;
            while (outermost.outer != null)
            {
                outermost = outermost.outer;
            }
            outermost.changes.Add(change);
            return true;
        }

        public void Dispose()
        {
            current = outer;
            if (outer == null && changes.Count > 0)
            {
                UndoHistory.AddStep(name, changes, enableRedo);
            }
        }
    }

    /// <summary>
    /// Suspends the recording of an object's changes until it is disposed.
    /// </summary>
    public sealed class SuspendUndoRedoGuard : IDisposable
    {
        private readonly IUndoableObject obj;
        private readonly bool wasSuspended;

        public SuspendUndoRedoGuard(IUndoableObject obj)
        {
            this.obj = obj;
            wasSuspended = obj.IsUndoRedoSuspended;
            obj.IsUndoRedoSuspended = true;
        }

        public void Dispose()
        {
            obj.IsUndoRedoSuspended = wasSuspended;
        }
    }

    public static class UndoRedoHelper
    {
        /// <summary>
        /// Runs the action in a scope, so its changes make one step of the given name.
        /// </summary>
        public static void PerformActionWithUndo(string name, Action action, bool enableRedo = true)
        {
            using (new UndoRedoScope(name, enableRedo))
            {
                action();
            }
        }
    }
}
