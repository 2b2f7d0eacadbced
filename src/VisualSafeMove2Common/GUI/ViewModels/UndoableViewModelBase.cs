using VisualSafeMove2Common.UndoRedo;

namespace VisualSafeMove2Common.GUI.ViewModels
{
    /// <summary>
    /// A view model whose changes are recorded for undo; it is suspended while it or its parent is.
    /// </summary>
    public abstract class UndoableViewModelBase : ViewModelBase, IUndoableObject
    {
        private readonly IUndoableObject parent;
        private bool isUndoRedoSuspended;

        protected UndoableViewModelBase(IUndoableObject parent)
        {
            this.parent = parent;
        }

        public bool IsUndoRedoSuspended
        {
            get
            {
                return isUndoRedoSuspended || (parent?.IsUndoRedoSuspended ?? false);
            }
            set
            {
                isUndoRedoSuspended = value;
            }
        }

        public void OnUndoRedoBegin(bool redo)
        {
        }

        public void OnUndoRedoEnd(bool redo)
        {
        }
    }
}
