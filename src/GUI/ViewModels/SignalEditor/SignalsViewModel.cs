/*
 * Top-level view model of the signal editor for one IOConfiguration. It builds device view models
 * for visible devices and an observable list of visible global signals, ending in one
 * NewGlobalSignalViewModel placeholder. The data model's Added, Removed and SubscriberAdded events
 * keep that list current, and each global row added or removed records a GlobalSignalUndoChange.
 * AnySignalChanged is raised when signals are added, removed or renamed. Delete goes through a
 * static command shared with the device lists, and Paste turns CSV rows into global signals inside
 * one undo scope.
 */
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using VisualSafeMove2Common.UndoRedo;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.Events;
using VisualSafeMoveCommon.GUI.Translation;
using SafeIOConfigurator.GUI.Controls.SignalEditor;
using SafeIOConfigurator.DataModels;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
    class SignalsViewModel : ViewModelBase, IUndoableObject
    {
        /// <summary>
        /// Static and shared by every instance and by DeviceSignalsViewModel. Its parameter must be
        /// an enumerable of SignalViewModelBase.
        /// </summary>
        public static Command DeleteSignalCommand { get; private set; }

        private IOConfiguration config;

        static SignalsViewModel()
        {
            DeleteSignalCommand = new Command(
                a =>
                {
                    UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_DeleteSignals, () =>
                    {
                        // Cast throws if any selected item is not a SignalViewModelBase. ToList
                        // copies the selection before any deletion, so deletions that change the
                        // source collection do not disturb the loop. Protected rows are skipped.
                        var cast = ((System.Collections.IEnumerable)a).Cast<SignalViewModelBase>().ToList();
                        foreach (var signal in cast.Where(s => !s.IsProtected))
                        {
                            signal.DeleteSignal();
                        }
                    }, false);
                },
                a => a is System.Collections.IEnumerable);
        }

        public CommandBindingCollection CommandBindings { get; private set; }

        /// <summary>
        /// The placeholder row is kept last, and AddGlobalSignal inserts each new row just before
        /// it.
        /// </summary>
        public ObservableCollection<GlobalSignalViewModel> GlobalSignalsWithNewSignal { get; private set; }

        private List<DeviceViewModel> devices;

        public IEnumerable<DeviceViewModel> Devices { get { return this.devices; } }

        public Signals SignalsDataModel { get; private set; }

        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event EventHandler AnySignalChanged = delegate { };

        public SignalsViewModel(IOConfiguration config)
        {
            this.config = config;
            SignalsDataModel = config.Signals;
            SignalsDataModel.Items.Added += Signals_Added;
            SignalsDataModel.Items.Removed += Signals_Removed;
            // Called once by hand with all current items, so existing signals get rename tracking.
            // This raises AnySignalChanged during construction.
            Signals_Added(SignalsDataModel, new ListEventArgs<Signal>(SignalsDataModel.Items));

            this.devices = new List<DeviceViewModel>();
            // Hidden devices get no DeviceViewModel and therefore no slot rows.
            foreach (var d in config.Devices.Where(d => d.IsVisible))
            {
                this.devices.Add(new DeviceViewModel(d, this));
            }

            this.GlobalSignalsWithNewSignal = new ObservableCollection<GlobalSignalViewModel>();
            foreach (var signal in config.Signals.GlobalSignals.Where(s => s.IsVisible))
            {
                this.GlobalSignalsWithNewSignal.Add(new GlobalSignalViewModel(signal, this));
            }
            // Added last, so it ends up after every real global row.
            this.GlobalSignalsWithNewSignal.Add(new NewGlobalSignalViewModel(this));

            // Register all SubscriberAdded events
            RegisterSignalEvents(config.Signals.Items);

            // Attached only after the initial rows are built, so signals that already exist are
            // not recorded as undo changes.
            config.Signals.Items.Added += Signal_Added;
            config.Signals.Items.Removed += Signal_Removed;

            CommandBindings = new CommandBindingCollection();
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                        (s, a) => { DeleteSignalCommand.Execute(a.Parameter); a.Handled = true; },
                        (s, a) => { a.CanExecute = DeleteSignalCommand.CanExecute(a.Parameter); a.Handled = true; }));

            // Unlike the device paste, this one ignores the selected index and marks the event
            // handled.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteGlobalSignals));
        }

        public void UpdateGlobalSignals()
        {
            // ToList copies the list, so adding view models cannot change the collection being
            // looped over. Hidden signals get no row, as in the constructor.
            foreach (var signal in config.Signals.GlobalSignals.Where(s => s.IsVisible).ToList())
            {
                // Rows are matched by data-model reference, so only missing signals get a new row.
                if (!GlobalSignalsWithNewSignal.Any(gs => gs.SignalDataModel == signal))
                {
                    AddGlobalSignal(signal);
                }
            }
        }

        private void PasteGlobalSignals(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
            {
                return;
            }

            var pasteData = (SignalEditorPasteData)e.Parameter;
            // An empty parse result is not rejected here, unlike in the device paste.
            if (!CSVSignalPasteDataParser.TryParseString(pasteData.PasteText, out var parsedData))
            {
                return;
            }

            // Check for duplicates in pasted data
            if (CSVSignalPasteDataParser.HasDuplicates(parsedData))
            {
                var result = MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_DuplicateInputSignalsOverride,
                                                              TranslatableStrings.Instance.CAPTION_Question_OverrideSignals);

                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            if (parsedData.Any(s => this.SignalsDataModel.Contains(s.Name)))
            {
                var result = MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_OverrideSignals,
                                                              TranslatableStrings.Instance.CAPTION_Question_OverrideSignals);

                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            using (var undoRedo = new UndoRedoScope(TranslatableStrings.Instance.UNDO_PasteSignals, enableRedo: false))
            {
                foreach (var pasteItem in parsedData)
                {
                    if (this.SignalsDataModel.Contains(pasteItem.Name))
                    {
                        this.SignalsDataModel.Remove(pasteItem.Name);
                    }

                    // An existing signal with the pasted name is removed and recreated, not
                    // edited, and a missing default becomes 0.
                    this.SignalsDataModel.GetOrCreate(pasteItem.Name, pasteItem.DefaultValue != null ? (int)pasteItem.DefaultValue : 0);
                }
            }

            // Set only after a paste that parsed; the early returns leave the event unhandled.
            e.Handled = true;
        }

        private void Signal_Removed(object sender, ListEventArgs<Signal> e)
        {
            UnregisterSignalEvents(e.Items);
            foreach (var signal in e.Items)
            {
                var viewModel = GlobalSignalsWithNewSignal.FirstOrDefault(a => a.SignalDataModel == signal);
                // Remove is called even when no row matched, and then it returns false with no
                // change. An undo change is recorded only for a row that actually existed.
                this.GlobalSignalsWithNewSignal.Remove(viewModel);
                if (viewModel != null)
                {
                    this.AddUndoChange(GlobalSignalUndoChange.CreateRemoveChange(this, viewModel));
                }
            }
        }

        private void Signal_Added(object sender, ListEventArgs<Signal> e)
        {
            // Register all SubscriberAdded events
            RegisterSignalEvents(e.Items);

            // Device signals are filtered out here and again in AddGlobalSignal.
            foreach (var signal in e.Items.Where(s => !s.IsDeviceSignal))
            {
                var globalSignal = AddGlobalSignal(signal);

                if (globalSignal != null)
                {
                    this.AddUndoChange(GlobalSignalUndoChange.CreateAddedChange(this, globalSignal));
                }
            }
        }

        private GlobalSignalViewModel AddGlobalSignal(Signal signal)
        {
            if (signal.IsDeviceSignal)
            {
                return null;
            }

            var globalSignal = new GlobalSignalViewModel(signal, this);
            // Example: two real rows plus the placeholder give a Count of 3. The new row goes to
            // index 2 and the placeholder moves to 3.
            this.GlobalSignalsWithNewSignal.Insert(this.GlobalSignalsWithNewSignal.Count - 1, globalSignal);
            return globalSignal;
        }

        private void UnregisterSignalEvents(IEnumerable<Signal> items)
        {
            foreach (var signal in items)
            {
                signal.SubscriberAdded -= Signal_SubscriberAdded;
            }
        }

        private void RegisterSignalEvents(IEnumerable<Signal> items)
        {
            foreach (var signal in items)
            {
                signal.SubscriberAdded += Signal_SubscriberAdded;
            }
        }

        private void Signal_SubscriberAdded(object sender, SubscriberAddedEventArgs e)
        {
            // Events from senders that are not a Signal are ignored.
            var signal = sender as Signal;
            if(signal == null)
            {
                return;
            }

            // Remove GlobalSignal if a signal is subscribed to
            if (signal.IsDeviceSignal)
            {
                // A signal that now counts as a device signal loses its global row, and no undo
                // change is recorded for that removal.
                var globalSignl = this.GlobalSignalsWithNewSignal.FirstOrDefault(g => g.SignalDataModel == signal);
                if (globalSignl != null)
                {
                    this.GlobalSignalsWithNewSignal.Remove(globalSignl);
                }
            }
        }

        /// <summary>
        /// IUndoableObject members; the begin and end hooks do nothing.
        /// </summary>
        public bool IsUndoRedoSuspended { get; set; }

        public void OnUndoRedoBegin(bool redo) { }

        public void OnUndoRedoEnd(bool redo) { }

        private void Signals_Removed(object sender, ListEventArgs<Signal> e)
        {
            foreach (var signal in e.Items)
            {
                // Rename tracking is detached from removed signals before the change is announced.
                signal.PropertyChanged -= Signal_PropertyChanged;
            }

            this.AnySignalChanged(this, EventArgs.Empty);
        }

        private void Signal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name changes are forwarded; other property changes raise nothing.
            if(e.PropertyName == nameof(Signal.Name))
            {
                this.AnySignalChanged(this, EventArgs.Empty);
            }
        }

        private void Signals_Added(object sender, ListEventArgs<Signal> e)
        {
            // Also run once by the constructor for the existing items, and the handler is attached
            // to each new signal.
            foreach (var signal in e.Items)
            {
                signal.PropertyChanged += Signal_PropertyChanged;
            }

            this.AnySignalChanged(this, EventArgs.Empty);
        }
    }
}
