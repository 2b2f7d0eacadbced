// Stand-in for the host program's undo history: a plain list of named steps. Undo and redo run the
// changes of the last step, backwards and forwards, with recording suspended meanwhile.
using System.Collections.Generic;
using System.Linq;

namespace RobotStudio.API.Core
{
    public static class UndoHistory
    {
        private class Step
        {
            public string Name;
            public IUndoChange[] Changes;
            public bool EnableRedo;
        }

        private static readonly List<Step> undoSteps = new List<Step>();
        private static readonly List<Step> redoSteps = new List<Step>();

        /// <summary>
        /// True while a step is undone or redone: the changes made then are not recorded.
        /// </summary>
        public static bool IsRecordingSuspended { get; private set; }

        /// <summary>
        /// Adds a step of the given changes, in the order they were made; a new step clears the
        /// steps that could be redone.
        /// </summary>
        public static void AddStep(string name, IEnumerable<IUndoChange> changes, bool enableRedo)
        {
            var step = new Step { Name = name, Changes = changes.ToArray(), EnableRedo = enableRedo };
            foreach (var change in step.Changes)
            {
                change.OnCloseDeltaState();
            }
            undoSteps.Add(step);
            redoSteps.Clear();
        }

        /// <summary>
        /// Undoes the last step; it can be redone only when it was added with redo enabled.
        /// </summary>
        public static bool Undo()
        {
            var step = Take(undoSteps);
            if (step == null)
            {
                return false;
            }
            Run(step.Changes.Reverse(), change => change.Undo());
            if (step.EnableRedo)
            {
                redoSteps.Add(step);
            }
            return true;
        }

        public static bool Redo()
        {
            var step = Take(redoSteps);
            if (step == null)
            {
                return false;
            }
            Run(step.Changes, change => change.Redo());
            undoSteps.Add(step);
            return true;
        }

        private static Step Take(List<Step> steps)
        {
            var step = steps.LastOrDefault();
            if (step != null)
            {
                steps.RemoveAt(steps.Count - 1);
            }
            return step;
        }

        private static void Run(IEnumerable<IUndoChange> changes, System.Action<IUndoChange> action)
        {
            IsRecordingSuspended = true;
            try
            {
                foreach (var change in changes)
                {
                    action(change);
                }
            }
            finally
            {
                IsRecordingSuspended = false;
            }
        }
    }
}
