/*
 * Owns the list of Signal objects and finds them by name, ignoring case, or by a subscriber that
 * is registered on them. GetOrCreate is how signals are created, so each one is hooked to
 * Signal_PropertyChanged and raises SignalChanged whenever any of its properties changes. Remove
 * unhooks that handler and disposes the signal, which raises the signal's Removed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Common.Collections;
using VisualSafeMove2Common.Events;

namespace SafeIOConfigurator.DataModels
{
    public class Signals
    {
        private NotificationList<Signal> items;
        public event EventHandler<ValueEventArgs<Signal>> SignalChanged = (object o, ValueEventArgs<Signal> a) => { };
        
        public NotificationEnumerable<Signal> Items
        {
            get
            {
                return items;
            }
        }

        public IEnumerable<Signal> GlobalSignals
        {
            get
            {
                return items.Where(s => !s.IsDeviceSignal);
            }
        }

        public Signals()
        {
            items = new NotificationList<Signal>(int.MaxValue, true);                        
        }

        public bool TryGetSignal(string name, out Signal signal)
        {
            // Gives the first match ignoring case. Renaming a signal goes through Contains, so a
            // case-only duplicate is refused.
            signal = Items.FirstOrDefault(s => s.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            return signal != null;
        }

        public bool TryGetSignal(ISignalSubscriber subscriber, out Signal signal)
        {
            // Finds the first signal where the subscriber is registered, whether as the writer or
            // as a reader.
            signal = Items.FirstOrDefault(s => s.IsSubscriber(subscriber));
            return signal != null;
        }

        public bool Contains(string name)
        {
            Signal sig;
            return TryGetSignal(name, out sig);
        }

        public void Remove(string name)
        {
            Signal sig;
            if (TryGetSignal(name, out sig))
            {
                Remove(sig);
            }
        }

        public void Remove(Signal signal)
        {
            // Only a signal that was really in the list is unhooked and disposed.
            if (items.Remove(signal))
            {
                signal.PropertyChanged -= Signal_PropertyChanged;
                signal.Dispose();
            }
        }
        
        
        public Signal GetOrCreate(string name, int defaultValue = 0, bool isVisible = true, bool isReadOnly = false, bool isProtected = false, ISignalSubscriber subscriber = null, bool overrideExistingSignal = false)
        {
            Signal signal = null;
            TryGetSignal(name, out signal);
            // With override requested, a subscriber given and a writable signal, the old signal is
            // removed and disposed. A new signal then replaces it and starts with only this
            // subscriber.
            if (signal != null && !signal.IsReadOnly && overrideExistingSignal && subscriber != null)
            {
                Remove(signal);
                signal = null;
            }
            else if(signal != null)
            {
                // Override without a subscriber updates a writable signal in place; a read-only
                // signal keeps its settings.
                if(!signal.IsReadOnly && overrideExistingSignal)
                {
                    signal.DefaultValue = defaultValue;
                    signal.IsVisible = isVisible;
                    signal.IsReadOnly = isReadOnly;
                    signal.IsProtected = isProtected;
                }
                if (subscriber != null)
                {
                    // Throws UnableToSubscribeException when CanSubscribe refuses the subscriber.
                    signal.RegisterSubscriber(subscriber);
                }
            }

            if(signal == null)
            {
                signal = new Signal(this, name, defaultValue, isVisible, isReadOnly, isProtected);
                if (subscriber != null)
                {
                    // The subscriber is registered before the signal is added, so if registration
                    // throws, the new signal never joins the list.
                    signal.RegisterSubscriber(subscriber);
                }
                signal.PropertyChanged += Signal_PropertyChanged;
                items.Add(signal);                
            }
            return signal;
        }

        public void RemoveRange(IEnumerable<Signal> signalsToRemove)
        {
            foreach (var sig in signalsToRemove)
            {
                Remove(sig);
            }
        }

        private void Signal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender is always one of the Signal objects that GetOrCreate hooked up.
            SignalChanged(this, new ValueEventArgs<Signal>((Signal)sender));
        }
    }
}
