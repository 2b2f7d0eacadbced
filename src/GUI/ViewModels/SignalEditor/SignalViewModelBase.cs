/*
 * View-model for one signal editor row, backed by a Signal from the shared Signals collection and
 * optionally tied to an ISignalSubscriber. Edits to Name and DefaultValue are buffered between
 * BeginEdit and EndEdit; outside an edit they are committed at once. Committing a name deletes the
 * signal when the name is blank. With a bound signal, a free name renames it and an existing name
 * merges into that signal. Without one, a signal is got or created by that name, each inside an
 * undo scope. The object listens to the bound signal's property and subscriber events and to
 * AnySignalChanged, and Dispose detaches them.
 */
using RobotStudio.API.Core;
using RobotStudio.Services.Rapid.Language;
using SafeIOConfigurator.DataModels;
using System;
using System.ComponentModel;
using System.Linq;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.UndoRedo;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
  internal abstract class SignalViewModelBase : ViewModelBase, IDataErrorInfo, IEditableObject, IUndoableObject, IDisposable
  {
    /// <summary>
    /// The bound signal. It is null when none is found or subscribing failed. GetOrCreateSignal and
    /// UpdateSignal replace it and move the event handlers across.
    /// </summary>
    private Signal signalDataModel;
    /// <summary>
    /// Buffered edit values; they are read and written only while isEditing is true.
    /// </summary>
    private string editingName;
    private int editingDefaultValue;
    private bool isEditing;
    private SignalsViewModel signalsVM;
    private EventHandler anySignalChanged;

    [Undoable]
    public virtual int DefaultValue
    {
      // Falls back to 0 when no signal is bound.
      get
      {
        if ( !this.isEditing )
          return this.SignalDataModel?.DefaultValue ?? 0;
        else
          return this.editingDefaultValue;
      }
      // With no edit open and no signal bound, the value is dropped, but the change is still
      // raised.
      set
      {
        if ( this.isEditing )
          this.editingDefaultValue = value;
        else if ( this.SignalDataModel != null )
          this.SignalDataModel.DefaultValue = value;
        this.RaisePropertyChanged("DefaultValue");
      }
    }

    public Signal SignalDataModel => this.signalDataModel;

    public ISignalSubscriber SignalSubscriber { get; }

    [Undoable]
    public string Name
    {
      get
      {
        if ( !this.isEditing )
          return this.SignalDataModel != null ? this.SignalDataModel.Name : string.Empty;
        else
          return this.editingName;
      }
      // Outside an edit, this commits immediately through CommitSignalName, which may rename,
      // merge or delete. Name is raised even when the commit is rejected, so the view reads back
      // the real name.
      set
      {
        if ( this.isEditing )
          this.editingName = value;
        else
          this.CommitSignalName(value);
        this.RaisePropertyChanged("Name");
      }
    }

    public Signals Signals => this.signalsVM.SignalsDataModel;

    public string Writer
    {
      get
      {
        return this.SignalDataModel == null || !this.SignalDataModel.HasWriter ? "" : this.SignalDataModel.Writer.Name;
      }
    }

    public string Readers
    {
      get
      {
        return this.SignalDataModel == null ? "" : string.Join(", ", this.SignalDataModel.Readers.Select(s => s.Name));
      }
    }

    public bool HasWriter => this.SignalDataModel?.HasWriter ?? false;

    public bool HasReader => this.SignalDataModel?.HasReader ?? false;

    public bool IsProtected
    {
      get => this.SignalDataModel?.IsProtected ?? false;
      set
      {
      }
    }

    public bool IsEditing => this.isEditing;

    /// <summary>
    /// Joins the non-empty Name and DefaultValue messages with newlines. An empty result means the
    /// row is valid, which the AnySignalChanged handler relies on.
    /// </summary>
    public string Error
    {
      get
      {
        return string.Join(Environment.NewLine, new string[2]
        {
          this["Name"],
          this["DefaultValue"]
        }.Where(a => !string.IsNullOrEmpty(a)));
      }
    }

    /// <summary>
    /// Name runs IsSignalValid on the current Name, which is the buffered one during an edit.
    /// DefaultValue must be 0 or 1, so 2 or -1 gives an error. Other column names give an empty
    /// string.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        string error = string.Empty;
        if ( columnName == "Name" )
          this.IsSignalValid(this.Name, out error);
        if ( columnName == "DefaultValue" && (this.DefaultValue < 0 || this.DefaultValue > 1) )
          error = TranslatableStrings.Instance.ERROR_InvalidSignalDefaultValue;
        return error;
      }
    }

    protected SignalViewModelBase(SignalsViewModel signalsVM, ISignalSubscriber subscriber)
      : this(signalsVM, subscriber, null)
    {
    }

    protected SignalViewModelBase(
      SignalsViewModel signalsVM,
      ISignalSubscriber subscriber,
      Signal signal)
    {
      // A change to any signal commits a pending edit that currently has no errors. An edit with
      // errors stays open.
      // The handler is kept, so Dispose can detach it.
      this.anySignalChanged = (sender, e) =>
      {
        if ( this.isEditing && string.IsNullOrEmpty(this.Error) )
          this.EndEdit();
      };
      // The Signal's handlers are registered before signalsVM is stored, but UpdateSignal runs
      // last because it reads Signals through signalsVM. It looks the signal up again by
      // subscriber, or by name when there is no subscriber.
      signalsVM.AnySignalChanged += this.anySignalChanged;
      this.signalDataModel = signal;
      if ( this.signalDataModel != null )
        this.RegisterSignalEvents(this.signalDataModel);
      this.signalsVM = signalsVM;
      this.SignalSubscriber = subscriber;
      this.UpdateSignal();
    }

    public virtual void DeleteSignal()
    {
      // Protected or unbound signals are left alone. This object's own subscription is dropped
      // before the signal is removed from the collection.
      if ( this.IsProtected || this.signalDataModel == null )
        return;
      this.UnregisterSubscription();
      this.Signals.Remove(this.signalDataModel);
    }

    public override string ToString() => this.Name;

    public void Dispose()
    {
      this.UnregisterSubscription();
      this.UnregisterSignalEvents(this.SignalDataModel);
      this.signalsVM.AnySignalChanged -= this.anySignalChanged;
    }

    /// <summary>
    /// If a signal with this name exists but refuses this subscriber, the current binding is kept
    /// unchanged. Otherwise the old subscription and handlers are dropped and the view-model
    /// rebinds.
    /// </summary>
    protected void GetOrCreateSignal(string name)
    {
      Signal signal;
      if ( this.Signals.TryGetSignal(name, out signal) && signal.CanSubscribe(this.SignalSubscriber) != CanSubscribeToSignalResult.Allowed )
        return;
      this.UnregisterSubscription();
      this.UnregisterSignalEvents(this.signalDataModel);
      try
      {
        // DefaultValue is read while the old signal, or the edit buffer, is still current, so a
        // newly created signal inherits that default. A failed subscription leaves the row
        // unbound, and RegisterSignalEvents then ignores the null.
        this.signalDataModel = this.Signals.GetOrCreate(name, this.DefaultValue, true, false, false, this.SignalSubscriber, false);
      }
      catch ( UnableToSubscribeException )
      {
        this.signalDataModel = null;
      }
      this.RegisterSignalEvents(this.signalDataModel);
      this.RaisePropertyChangedForAllProperties();
    }

    protected void UpdateSignal()
    {
      // The old reference is saved first, because TryGetSignal writes straight into the field.
      Signal previousSignal = this.signalDataModel;
      if ( this.SignalSubscriber != null )
      {
        if ( !this.Signals.TryGetSignal(this.SignalSubscriber, out this.signalDataModel) )
          this.signalDataModel = null;
      }
      else if ( !this.Signals.TryGetSignal(this.Name, out this.signalDataModel) )
        this.signalDataModel = null;
      // When the lookup finds the same object, no handlers move and nothing is raised.
      if ( previousSignal == this.signalDataModel )
        return;
      if ( previousSignal != null )
        this.UnregisterSignalEvents(previousSignal);
      if ( this.signalDataModel != null )
        this.RegisterSignalEvents(this.signalDataModel);
      this.RaisePropertyChangedForAllProperties();
    }

    /// <summary>
    /// Both register and unregister ignore null, so callers can pass an unbound signal.
    /// </summary>
    protected virtual void RegisterSignalEvents(Signal signal)
    {
      if ( signal == null )
        return;
      signal.SubscriberAdded += this.Signal_SubscriptionChanged;
      signal.SubscriberRemoved += this.Signal_SubscriptionChanged;
      signal.PropertyChanged += this.SignalDataModel_PropertyChanged;
    }

    protected virtual void UnregisterSignalEvents(Signal signal)
    {
      if ( signal == null )
        return;
      signal.SubscriberAdded -= this.Signal_SubscriptionChanged;
      signal.SubscriberRemoved -= this.Signal_SubscriptionChanged;
      signal.PropertyChanged -= this.SignalDataModel_PropertyChanged;
    }

    /// <summary>
    /// Forwards each property name unchanged, so bindings on same-named properties here refresh.
    /// </summary>
    private void SignalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.RaisePropertyChanged( e.PropertyName );
    }

    /// <summary>
    /// A subscriber change can alter Writer, Readers, HasWriter and HasReader, so every property is
    /// raised.
    /// </summary>
    protected virtual void Signal_SubscriptionChanged(object sender, SubscriberAddedEventArgs e)
    {
      this.RaisePropertyChangedForAllProperties();
    }

    private void UnregisterSubscription()
    {
      // Needs both a subscriber and a bound signal; otherwise there is nothing to unregister.
      if ( this.SignalSubscriber == null || this.signalDataModel == null )
        return;
      this.signalDataModel.UnregisterSubscriber(this.SignalSubscriber);
    }

    public void BeginEdit()
    {
      // A second BeginEdit keeps the first snapshot.
      if ( this.isEditing )
        return;
      this.editingName = this.Name;
      this.editingDefaultValue = this.DefaultValue;
      this.isEditing = true;
    }

    public void EndEdit()
    {
      if ( !this.isEditing )
        return;
      // isEditing is cleared before committing, so CommitSignalName and the DefaultValue setter
      // act on the model instead of the buffer. The default is written after the name commit, so
      // it lands on the signal bound after a rename or merge.
      this.isEditing = false;
      this.CommitSignalName(this.editingName);
      this.DefaultValue = this.editingDefaultValue;
      this.RaisePropertyChanged("Name");
      this.RaisePropertyChanged("DefaultValue");
      this.RaisePropertyChanged("Error");
    }

    public void CancelEdit()
    {
      if ( !this.isEditing )
        return;
      // Dropping the flag makes the getters read the model again. The notifications make the view
      // discard the buffered text.
      this.isEditing = false;
      this.RaisePropertyChanged("Name");
      this.RaisePropertyChanged("DefaultValue");
      this.RaisePropertyChanged("Error");
    }

    protected virtual void CommitSignalName(string value)
    {
      string error;
      // An invalid name is ignored and NewSignalNameCommitted is not raised.
      if ( !this.IsSignalValid(value, out error) )
        return;
      if ( string.IsNullOrWhiteSpace(value) )
      {
        this.DeleteSignal();
      }
      else if ( this.SignalDataModel != null )
      {
        // An unchanged name returns early, so no event is raised.
        if ( this.SignalDataModel.Name.Equals(value) )
          return;
        if ( this.Signals.Contains(value) )
        {
          // The question is asked only when this signal has more than one subscriber. Answering No
          // raises Name so the view reverts.
          if ( this.signalDataModel.NumSubscribers > 1 && MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_SignalNameAlreadyExists, "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No )
          {
            this.RaisePropertyChanged("Name");
            return;
          }
          using ( new UndoRedoScope(TranslatableStrings.Instance.UNDO_SignalsMerged, false) )
          {
            // The old name is captured before DeleteSignal. Delete and create run with recording
            // suspended on signalsVM, so the single merge change is the only undo step.
            string previousSignalName = this.signalDataModel.Name;
            using ( new SuspendUndoRedoGuard(this.signalsVM) )
            {
              this.DeleteSignal();
              this.GetOrCreateSignal(value);
            }
            this.AddUndoChange(new SignalViewModelBase.SignalMergeUndoChange(this, previousSignalName, value, this.signalsVM));
          }
        }
        else
        {
          using ( new UndoRedoScope(TranslatableStrings.Instance.UNDO_SignalRename, false) )
          {
            // The backup is added before the assignment, so it is taken while the old name is
            // still set.
            this.AddUndoChange(new UndoableObjectBackup(this));
            this.SignalDataModel.Name = value;
          }
        }
      }
      else
      {
        using ( new UndoRedoScope(TranslatableStrings.Instance.UNDO_SignalRename, false) )
        {
          // With no bound signal, an existing signal of that name is removed and then created anew
          // with this subscriber.
          if ( this.Signals.Contains(value) )
            this.signalsVM.SignalsDataModel.Remove(value);
          this.AddUndoChange(new UndoableObjectBackup(this));
          using ( new SuspendUndoRedoGuard(this.signalsVM) )
          {
            this.GetOrCreateSignal(value);
          }
        }
      }
      // Raised after a delete, rename or merge, but not after the early returns above.
      this.RaiseNewSignalNameCommitted();
    }

    protected void RaiseNewSignalNameCommitted()
    {
      this.NewSignalNameCommitted(this, EventArgs.Empty);
    }

    protected virtual bool IsSignalValid(string name, out string error)
    {
      error = string.Empty;
      // Empty and unchanged names pass. An existing name is valid here, since committing it
      // merges the two signals, unless both have a writer. Later checks overwrite earlier
      // messages, so an invalid RAPID name is reported over a writer clash.
      if ( string.IsNullOrEmpty(name) )
        return true;
      if ( (this.SignalDataModel != null ? this.SignalDataModel.Name : "") == name )
        return true;
      Signal signal;
      // The writer clash is checked only when this row's subscriber writes. A writer renaming to a
      // signal that already has a writer gets ERROR_SignalAlreadyHasAWriter.
      if ( this.SignalSubscriber != null && this.SignalSubscriber.IsWriter && (this.Signals.TryGetSignal(name, out signal) && signal.HasWriter) )
        error = TranslatableStrings.Instance.ERROR_SignalAlreadyHasAWriter;
      if ( !RapidLanguageUtils.IsValidRapidName(name) )
        error = TranslatableStrings.Instance.ERROR_InvalidRAPIDName;
      return string.IsNullOrEmpty(error);
    }

    public bool IsUndoRedoSuspended { get; set; }

    public void OnUndoRedoBegin(bool redo)
    {
    }

    public void OnUndoRedoEnd(bool redo)
    {
    }

    /// <summary>
    /// The empty initial handler lets RaiseNewSignalNameCommitted invoke the event without a null
    /// check.
    /// </summary>
    public event EventHandler NewSignalNameCommitted = (sender, e) =>
    {
    };

    /// <summary>
    /// Undo rebinds the view-model to the previous name, recreating that signal if needed, and
    /// refreshes global signals unless the merged signal is a device signal. Redo repeats the
    /// delete and the rebind to the merged name.
    /// </summary>
    private class SignalMergeUndoChange : IUndoChange
    {
      private SignalsViewModel signalsVM;
      private string previousSignalName;
      private string mergedSignalName;
      private SignalViewModelBase signal;

      public SignalMergeUndoChange(
        SignalViewModelBase signal,
        string previousSignalName,
        string mergedSignalName,
        SignalsViewModel signalsVM)
      {
        this.signalsVM = signalsVM;
        this.previousSignalName = previousSignalName;
        this.signal = signal;
        this.mergedSignalName = mergedSignalName;
      }

      public void OnCloseDeltaState()
      {
      }

      public void OnReopenDeltaState()
      {
      }

      public void Redo()
      {
        this.signal.DeleteSignal();
        this.signal.GetOrCreateSignal(this.mergedSignalName);
      }

      public void Undo()
      {
        // Captured before rebinding, since GetOrCreateSignal replaces SignalDataModel.
        Signal mergedSignal = this.signal.SignalDataModel;
        this.signal.GetOrCreateSignal(this.previousSignalName);
        if ( mergedSignal.IsDeviceSignal )
          return;
        this.signalsVM.UpdateGlobalSignals();
      }

      public enum ChangeType
      {
        Merged,
        UnMerged,
      }
    }
  }
}
