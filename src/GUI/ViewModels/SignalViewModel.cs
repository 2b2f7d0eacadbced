/*
 * Wraps one Signal for display, flattening its writer and readers into strings and flags and
 * relaying the data model's events. Every getter falls back to an empty string, false or
 * SignalLayer.None when there is no data model.
 */
using System;
using System.Linq;
using SafeIOConfigurator.DataModels;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.Events;

namespace SafeIOConfigurator.GUI.ViewModels
{
    public class SignalViewModel : ViewModelBase
    {
        public Signal SignalDataModel { get; private set; }

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler SignalRemoved = delegate { };

        public string Name { get { if (SignalDataModel == null) return ""; return SignalDataModel.Name; } }
        public string Writer { get { if (SignalDataModel == null || !SignalDataModel.HasWriter) return ""; return SignalDataModel.Writer.Name; } }
        public SignalLayer WriterLayer { get { return SignalDataModel?.WriterLayer ?? SignalLayer.None; } }
        /// <summary>
        /// Reader names joined with a comma and a space: readers A and B give "A, B", and no
        /// readers give an empty string.
        /// </summary>
        public string Readers { get { if (SignalDataModel == null) return ""; return String.Join(", ", SignalDataModel.Readers.Select(s => s.Name)); } }
        public bool IsVisible { get { if (SignalDataModel == null) return false; return SignalDataModel.IsVisible; } }
        public bool IsDeviceWriter { get { if (SignalDataModel == null) return false; return SignalDataModel.IsDeviceWriter; } }
        public bool IsDeviceReader { get { if (SignalDataModel == null) return false; return SignalDataModel.IsDeviceReader; } }
        public bool HasWriter { get { if (SignalDataModel == null) return false; return SignalDataModel.HasWriter; } }
        public bool HasReader { get { if (SignalDataModel == null) return false; return SignalDataModel.HasReader; } }
        public bool IsProtected { get { if (SignalDataModel == null) return false; return SignalDataModel.IsProtected; } set { if (SignalDataModel != null) { SignalDataModel.IsProtected = value; } } }


        public bool HasWriterOrReader { get { return HasWriter || HasReader; } }
        public bool HasWriterAndReader { get { return HasWriter && HasReader; } }

        public SignalViewModel(Signal s)
        {
            SignalDataModel = s;

            // A subscriber change can alter the writer, the readers and every flag derived from
            // them, so all properties are refreshed together.
            SignalDataModel.SubscriberAdded += (o, a) => { RaisePropertyChangedForAllProperties(); };
            SignalDataModel.SubscriberRemoved += (o, a) => { RaisePropertyChangedForAllProperties(); };
            // The removal is re-raised with this view model as the sender, so listeners can find
            // the entry to drop.
            SignalDataModel.Removed += (o, a) => { SignalRemoved(this, EventArgs.Empty); };

            // Data model property changes are passed on under the same name, so only view-model
            // properties named like the data model's are refreshed this way.
            SignalDataModel.PropertyChanged += (o, a) => { RaisePropertyChanged(a.PropertyName); };
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
