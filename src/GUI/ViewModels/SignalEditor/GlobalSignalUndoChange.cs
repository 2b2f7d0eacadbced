/*
 * Undo record for one global signal that was added or removed. The signal's name and default value
 * are copied when the record is created, and the view model is not kept. Undo reverses the
 * recorded change through GetOrCreate or Remove by name, and Redo repeats it. The delta-state
 * hooks do nothing.
 */
using RobotStudio.API.Core;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{

    class GlobalSignalUndoChange : IUndoChange
    {
        enum ChangeType { Added, Removed };

        private ChangeType change;
        private SignalsViewModel signalsVM;

        private string signalName;
        private int defaltValue;

        public static GlobalSignalUndoChange CreateRemoveChange(SignalsViewModel signalsVM, GlobalSignalViewModel globalSignal)
        {
            return new GlobalSignalUndoChange(signalsVM, globalSignal, ChangeType.Removed);
        }

        public static GlobalSignalUndoChange CreateAddedChange(SignalsViewModel signalsVM, GlobalSignalViewModel globalSignal)
        {
            return new GlobalSignalUndoChange(signalsVM, globalSignal, ChangeType.Added);
        }

        /// <summary>
        /// Only reachable through the two factory methods, which fix the change kind.
        /// </summary>
        private GlobalSignalUndoChange(SignalsViewModel signalsVM, GlobalSignalViewModel globalSignal, ChangeType change)
        {
            this.signalsVM = signalsVM;
            // Read once here; later edits to the view model do not reach this record.
            this.signalName = globalSignal.Name;
            this.defaltValue = globalSignal.DefaultValue;
            this.change = change;
        }

        public void OnCloseDeltaState()
        {
        }

        public void OnReopenDeltaState()
        {
        }

        public void Redo()
        {
            switch (this.change)
            {
                case ChangeType.Added:
                    AddSignal();
                    break;
                case ChangeType.Removed:
                    RemoveSignal();
                    break;
            }
        }

        public void Undo()
        {
            switch (this.change)
            {
                case ChangeType.Added:
                    RemoveSignal();
                    break;
                case ChangeType.Removed:
                    AddSignal();
                    break;
            }
        }

        private void AddSignal()
        {
            // Recreates the signal by name with the default value captured at creation.
            this.signalsVM.SignalsDataModel.GetOrCreate(this.signalName, this.defaltValue);
        }

        private void RemoveSignal()
        {
            // Removes by name only, so any signal that now carries this name is the one affected.
            this.signalsVM.SignalsDataModel.Remove(this.signalName);
        }
    }
}
