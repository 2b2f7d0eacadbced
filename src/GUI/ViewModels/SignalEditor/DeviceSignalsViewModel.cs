/*
 * Holds the slot view models of one device direction and handles the Delete and Paste commands
 * aimed at that list. Delete is forwarded to the static SignalsViewModel.DeleteSignalCommand.
 * Paste parses CSV text and asks before going on with duplicate rows or overwriting existing
 * names. Inside one undo scope it then renames slots and sets default values. Each row goes to the
 * slot with its explicit offset, or else to the next position counted from the selected index.
 * Rows that cannot be placed or subscribed are logged and skipped, and one error box follows if
 * any subscription was refused.
 */
using System.Collections.Generic;
using System.Windows.Input;

using VisualSafeMove2Common.GUI;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.UndoRedo;
using VisualSafeMoveCommon.GUI.Translation;
using System;
using System.Linq;
using SafeIOConfigurator.GUI.Controls.SignalEditor;
using ABB.Robotics.RobotStudio;
using SafeIOConfigurator.DataModels;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
    class DeviceSignalsViewModel
    {
        /// <summary>
        /// Copied into a new list in the constructor, in the order the caller supplies. Positional
        /// paste indexes into this list, and DeviceViewModel supplies it in offset order.
        /// </summary>
        private List<DeviceSignalViewModel> signals;

        /// <summary>
        /// Shared data model; paste checks pasted names against it and removes signals whose names
        /// clash.
        /// </summary>
        private Signals signalsDataModel;

        public IEnumerable<DeviceSignalViewModel> Signals
        {
            get { return this.signals; }
        }

        public CommandBindingCollection CommandBindings { get; private set; }

        public DeviceSignalsViewModel(IEnumerable<DeviceSignalViewModel> signals, Signals signalsDataModel)
        {
            this.signals = new List<DeviceSignalViewModel>(signals);
            this.signalsDataModel = signalsDataModel;

            CommandBindings = new CommandBindingCollection();

            // Both the execute and can-execute handlers set Handled, so the routed command stops
            // at this binding.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                        (s, a) => { SignalsViewModel.DeleteSignalCommand.Execute(a.Parameter); a.Handled = true; },
                        (s, a) => { a.CanExecute = SignalsViewModel.DeleteSignalCommand.CanExecute(a.Parameter); a.Handled = true; }));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteSignals));
        }

        private void PasteSignals(object sender, ExecutedRoutedEventArgs e)
        {
            // Any non-null parameter is cast below, so it must be a SignalEditorPasteData or the
            // cast throws.
            if(e.Parameter == null)
            {
                return;
            }

            var pasteData = (SignalEditorPasteData)e.Parameter;
            
            // Text that fails to parse, or parses to zero rows, ends the paste before any prompt.
            if (!CSVSignalPasteDataParser.TryParseString(pasteData.PasteText, out var parsedData) ||
               !parsedData.Any())
            {
                return;
            }
            
            // Check for duplicates in pasted data
            if (CSVSignalPasteDataParser.HasDuplicates(parsedData))
            {
                // Only Cancel aborts; any other answer lets the paste go on with the duplicate
                // rows.
                var result = MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_DuplicateInputSignalsOverride,
                                                              TranslatableStrings.Instance.CAPTION_Question_OverrideSignals);

                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // A second prompt appears when any pasted name already exists in the data model.
            if (parsedData.Any(s => this.signalsDataModel.Contains(s.Name)))
            {
                var result = MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_OverrideSignals,
                                                              TranslatableStrings.Instance.CAPTION_Question_OverrideSignals);

                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // Cleared only when CanSubscribe refuses a row; rows with no matching slot only log a
            // warning and leave it true.
            bool isValid = true;

            using (var undoRedo = new UndoRedoScope(TranslatableStrings.Instance.UNDO_PasteSignals, enableRedo: false))
            {
                // Example: a SelectedIndex of 2 with three rows lacking offsets fills slots 2, 3
                // and 4. A negative SelectedIndex starts at slot 0.
                var index = pasteData.SelectedIndex >= 0 ? pasteData.SelectedIndex : 0;

                foreach (var pasteItem in parsedData)
                {
                    DeviceSignalViewModel signal = null;
                    // A row with an explicit offset picks the slot whose Offset equals it and does
                    // not advance index. If no slot has that offset, the result is null.
                    if (pasteItem.Offset != null)
                    {
                        signal = this.signals.FirstOrDefault(s => s.Offset == (int)pasteItem.Offset);
                    }
                    else if (index < this.signals.Count && index >= 0)
                    {
                        // A positional row takes the next slot. Once index passes the end of the
                        // list, every further positional row gets null.
                        signal = this.signals[index++];
                    }

                    if (signal == null)
                    {
                        Logger.AddMessage(new LogMessage($"Unable to find matching signal: {pasteItem.Name} offset: {pasteItem.Offset}", LogMessageSeverity.Warning));
                        continue;
                    }

                    // If a signal with the pasted name already exists, it must accept this slot's
                    // subscriber. If it does not, the row is logged as an error and skipped before
                    // anything is removed.
                    if (this.signalsDataModel.TryGetSignal(pasteItem.Name, out var sig))
                    {
                        var result = sig.CanSubscribe(signal.SignalSubscriber);

                        if(result != CanSubscribeToSignalResult.Allowed)
                        {
                            Logger.AddMessage(new LogMessage(string.Format(TranslatableStrings.Instance.ERROR_UnableToPasteSignal_Format,
                                                             ErrorMessageHelper.CanSubscribeToErrorMessage(result, pasteItem.Name)) ,
                                                             LogMessageSeverity.Error));

                            isValid = false;
                            continue;
                        }
                    }
                    
                    if(this.signalsDataModel.Contains(pasteItem.Name))
                    {
                        this.signalsDataModel.Remove(pasteItem.Name);
                    }

                    // The slot is renamed only after any same-named signal was removed.
                    // DefaultValue changes only when the row gives one, so a blank value keeps the
                    // slot's current default.
                    signal.Name = pasteItem.Name;

                    if(pasteItem.DefaultValue != null)
                    {
                        signal.DefaultValue = (int)pasteItem.DefaultValue;
                    }
                }
            }

            // A single error box covers the whole paste and is shown after the undo scope has
            // closed.
            if(!isValid)
            {
                MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_CouldNotPasteAllSignal,
                                             TranslatableStrings.Instance.CAPTION_ERROR);
            }
        }
    }
}
