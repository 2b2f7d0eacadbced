/*
 * Wraps a syntax editor so that text typed in it is parsed into a LogicExpression, and a
 * LogicExpression set from outside is shown as text. Changes to Signals, SignalLayer or
 * UndoRedoParent rebuild the editor's language, which carries the parser and completion that
 * depend on the signals. After each parse, unknown-signal errors are collected into a list that
 * drives HasMissingSignals, and a click handler can create those signals and force a reparse. A
 * shared isUpdatingExpression flag keeps the two directions of the text/expression sync from
 * feeding back into each other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using ActiproSoftware.Text.Implementation;
using System;
using SafeIOConfigurator.DataModels;
using VisualSafeMove2Common.UndoRedo;
using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// Interaction logic for CLSyntaxEditor.xaml
    /// </summary>
    public partial class CLSyntaxEditor : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty undoRedoParentProperty = DependencyProperty.Register("UndoRedoParent", typeof(IUndoableObject), typeof(CLSyntaxEditor),
            new PropertyMetadata(null, new PropertyChangedCallback(UndoRedoParentChanged)) );

        private static void UndoRedoParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CLSyntaxEditor).UpdateLanguage();
        }

        public IUndoableObject UndoRedoParent
        {
            get => (IUndoableObject)GetValue(undoRedoParentProperty);
            set => SetValue(undoRedoParentProperty, value);
        }


        internal static readonly DependencyProperty LogicExpressionProperty =
            DependencyProperty.Register("LogicExpression", typeof(LogicExpression), typeof(CLSyntaxEditor),
            new PropertyMetadata(null, new PropertyChangedCallback(LogicExpressionChanged)));

        private static void LogicExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CLSyntaxEditor).LogicExpressionChanged();
        }

        internal LogicExpression LogicExpression
        {
            get => (LogicExpression)GetValue(LogicExpressionProperty);
            set => SetValue(LogicExpressionProperty, value);
        }


        internal static readonly DependencyProperty SignalsProperty =
            DependencyProperty.Register("Signals", typeof(Signals), typeof(CLSyntaxEditor),
            new PropertyMetadata(null, new PropertyChangedCallback(SignalsChanged)));

        private static void SignalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CLSyntaxEditor).SignalsChanged();
        }

        internal Signals Signals
        {
            get => (Signals)GetValue(SignalsProperty);
            set => SetValue(SignalsProperty, value);
        }

        internal static readonly DependencyProperty SignalLayerProperty =
            DependencyProperty.Register("SignalLayer", typeof(SignalLayer), typeof(CLSyntaxEditor),
            new PropertyMetadata(SignalLayer.PreLogic, new PropertyChangedCallback(SignalLayerPropertyChanged)));

        private static void SignalLayerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CLSyntaxEditor).UpdateLanguage();
        }

        internal SignalLayer SignalLayer
        {
            get => (SignalLayer)GetValue(SignalLayerProperty);
            set => SetValue(SignalLayerProperty, value);
        }

        /// <summary>
        /// True while either sync direction is writing, so the opposite direction skips its update
        /// instead of looping text to expression to text.
        /// </summary>
        bool isUpdatingExpression;

        public CLSyntaxEditor()
        {
            // Created before InitializeComponent and UpdateLanguage so HasMissingSignals and the
            // parse handler never see a null list.
            missingSignals = new List<CLParseData.UnknownSignalError>();
            InitializeComponent();
            UpdateLanguage();
            syntaxEditor.Document.ParseDataChanged += Document_ParseDataChanged;
        }

        private void Document_ParseDataChanged(object sender, ActiproSoftware.Text.Parsing.ParseDataPropertyChangedEventArgs e)
        {
            // Cleared on every parse result, so a parse that yields no CLParseData leaves
            // HasMissingSignals false.
            missingSignals.Clear();

            if (e.NewValue is CLParseData data)
            {
                UpdateExpression(data);
                missingSignals.AddRange(data.Errors.Where(a => a is CLParseData.UnknownSignalError).Cast<CLParseData.UnknownSignalError>());
            }

            // Raised even when the list did not change, so bindings always re-read the flag after
            // a parse.
            RaisePropertyChanged("HasMissingSignals");
        }

        private void UpdateExpression(CLParseData parseData)
        {
            if(parseData == null) { return; }
            if(parseData.LogicExpression == null) { return; }
            // Skips pushing a parse result while the text is being set from LogicExpression, since
            // that text already matches the expression.
            if (isUpdatingExpression) { return; }
            
            // Assigned later on the dispatcher, and the flag is set inside the deferred action so
            // LogicExpressionChanged sees it and does not rewrite the document text the user is
            // editing.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            {
                isUpdatingExpression = true;
                try
                {
                    LogicExpression = parseData.LogicExpression;
                }
                finally
                {
                    isUpdatingExpression = false;
                }
            }));
        }

        /// <summary>
        /// Builds a new language from the current Signals and SignalLayer; called from the
        /// constructor with the defaults (no signals, PreLogic) and again after each relevant
        /// property change.
        /// </summary>
        private void UpdateLanguage()
        {
            syntaxEditor.Document.Language = new CLSyntaxLanguage(Signals, this.SignalLayer);
        }

        private void LogicExpressionChanged()
        {
            // Returns when the change came from UpdateExpression, avoiding a SetText that would
            // trigger another parse.
            if (isUpdatingExpression) { return; }
            try
            {
                isUpdatingExpression = true;
                if (LogicExpression == null)
                {
                    // A null expression clears the editor; the finally block still resets the flag
                    // after this early return.
                    syntaxEditor.Document.SetText("");
                    return;
                }
                
                syntaxEditor.Document.SetText(LogicExpression.ToString());
            }
            finally
            {
                isUpdatingExpression = false;
            }
        }

        private void SignalsChanged()
        {
            UpdateLanguage();
        }

        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Starts with an empty handler so RaisePropertyChanged can invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (o, a) => { };

        private void RaisePropertyChanged(string property)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion

        #region MissingSignalsErrorList

        List<CLParseData.UnknownSignalError> missingSignals;

        /// <summary>
        /// False both when the list is null and when the last parse found no unknown signals.
        /// </summary>
        public bool HasMissingSignals => missingSignals != null && missingSignals.Any();

        private void CreateMissingSignals_Click(object sender, RoutedEventArgs e)
        {
            // Takes a snapshot of the names before creating signals, so the loop does not
            // enumerate missingSignals itself.
            var signalNames = missingSignals.Select(s => s.SignalName).ToList();
            foreach (var name in signalNames)
            {
                Signals.GetOrCreate(name);
            }

            // Setting the same text again triggers a reparse, which now finds the new signals and
            // refreshes missingSignals and HasMissingSignals.
            syntaxEditor.Document.SetText(syntaxEditor.Text);
        }
        #endregion
    }
}
