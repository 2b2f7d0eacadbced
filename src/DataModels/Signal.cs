using System;
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Common.Collections;
using VisualSafeMove2Common;
using VisualSafeMove2Configurations.Versions.Latest;
using System.ComponentModel;
using VisualSafeMove2Common.Events;

namespace SafeIOConfigurator.DataModels
{
    /// <summary>
    /// A named on/off signal with at most one writer and any number of readers. Equality and hash
    /// codes go by Name alone.
    /// </summary>
    public class Signal : DataModelBase, IEquatable<Signal>, IDisposable, ICanBeProtected
    {
        private string name;
        private int defualtValue;
        private Signals signals;
        private HashSet<ISignalSubscriber> readers;
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<SubscriberAddedEventArgs> SubscriberAdded = (object o, SubscriberAddedEventArgs a) => { };
        public event EventHandler<SubscriberAddedEventArgs> SubscriberRemoved = (object o, SubscriberAddedEventArgs a) => { };
        public event EventHandler Removed = (object o, EventArgs a) => { };

        private bool isProtected;
        public bool IsProtected
        {
            get
            {
                return isProtected;
            }
            set
            {
                isProtected = value;
                RaisePropertyChanged(nameof(IsProtected));
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if(String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("A signal must have a name, it cannot be null or empty");
                }
                // A rename to the current name returns here, so the signal is not rejected as a
                // duplicate of itself. This comparison is case-sensitive.
                if(value.Equals(name))
                {
                    return;
                }
                // Contains ignores case, so a name that differs from an existing one only by case
                // is rejected.
                if (signals.Contains(value))
                {
                    throw new ArgumentException("A signal with that name already exists");
                }
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public int DefaultValue
        {
            get
            {
                return defualtValue;
            }
            set
            {
                // Clamps the value to 0 or 1. For example, 5 becomes 1 and -3 becomes 0.
                defualtValue = Math.Min(1, Math.Max(0, value));
                RaisePropertyChanged(nameof(DefaultValue));
            }
        }

        public bool HasWriter
        {
            get
            {
                return Writer != null;
            }
        }

        public bool HasReader
        {
            get
            {
                return readers.Any();
            }
        }

        public int NumSubscribers
        {
            get
            {
                // The writer counts as one subscriber, plus one for each reader.
                return readers.Count + (HasWriter ? 1 : 0);
            }
        }

        public IEnumerable<ISignalSubscriber> Readers { get { return readers; } }

        public ISignalSubscriber Writer { get; private set;  }


        public SignalLayer WriterLayer
        {
            get
            {
                // None is returned when there is no writer, so the layer comparisons in
                // CanSubscribe still work.
                if (!HasWriter) return SignalLayer.None;                
                return Writer.Layer;
            }
        }

        public bool IsDeviceSignal
        {
            get
            {
                return IsDeviceWriter || IsDeviceReader;
            }
        }

        public bool IsDeviceWriter
        {
            get
            {
                return Writer is DeviceSignalSubscriber;
            }
        }
       
        public bool IsDeviceReader
        {
            get
            {
                return readers.Any(r => r is DeviceSignalSubscriber);
            }
        }

        public bool IsSafetyEnableSignal
        {
            get
            {
                return readers.Any(r => r is FunctionIOMappingSafetyEnabledSignalSubscriber);
            }
        }

        public string WriterReaderString
        {
            get
            {
                string res = "";

                if (HasWriter)
                {
                    res += Writer.Name + (HasReader ? "," : "");
                }

                res += string.Join(",", Readers.Select(r => r.Name));

                return res;
            }
        }

        public bool IsVisible { get; set; }
        public bool IsReadOnly { get; set; }

        internal Signal(Signals signals, string name, int defaultValue, bool isVisible, bool isReadOnly, bool isProtected)
        {
            // This must be assigned before Name, because the Name setter checks the collection for
            // duplicates.
            this.signals = signals;
            Name = name;
            DefaultValue = defaultValue;
            Writer = null;
            readers = new HashSet<ISignalSubscriber>();
            IsVisible = isVisible;
            IsReadOnly = isReadOnly;
            IsProtected = isProtected;            
        }  

        /// <summary>
        /// Determines wheter the <paramref name="subscriber"/> is subscribed to this signal 
        /// </summary>
        public bool IsSubscriber(ISignalSubscriber subscriber)
        {
            // Only the slot that matches the subscriber's role is checked. A writer is never
            // looked for among the readers.
            if (subscriber.IsWriter)
            {
                return HasWriter && Writer.Equals(subscriber);                
            }
            else
            {
                return readers.Any(r => r.Equals(subscriber));
            }
        }        

        /// <summary>
        /// Determines whether the <paramref name="subscriber"/> can subscribe to this signal
        /// </summary>
        public CanSubscribeToSignalResult CanSubscribe(ISignalSubscriber subscriber)
        {

            // A null subscriber is reported as Other rather than throwing.
            if (subscriber == null)
            {
                return CanSubscribeToSignalResult.Other;
            }

            // If one of the subscribers requires that the entire signal is occupied
            // there may not be more than one reader, and the reader must be the subscriber

            // We start by testing if one of the subscribers is trying to occupy the entire signal
            if (subscriber.OccupiesEntireSignal)
            {
                // If there are already readers there can't be other readers, or the writer must already be the subscriber
                if (HasReader && !Readers.Any(r => r == subscriber) || HasWriter && Writer != subscriber)
                {
                    return CanSubscribeToSignalResult.SignalOccupied;
                }
            }

            // If one of the subscriber needs the entire signal for themselves and somebody is already there
            if ((HasWriter && Writer.OccupiesEntireSignal && Writer != subscriber) || (HasReader && Readers.Any(r => r.OccupiesEntireSignal && r != subscriber)))
            {
                return CanSubscribeToSignalResult.SignalOccupied;
            }

            // If the subscriber is a DeviceSignal, we can subscribe already
            if(subscriber is DeviceSignalSubscriber)
            {
                return CanSubscribeToSignalResult.Allowed;
            }

            if(subscriber is FunctionIOMappingSafetyEnabledSignalSubscriber)
            {
                return CanSubscribeToSignalResult.Allowed;
            }

            //The SafetyEnable signal can only be written to in the pre logic layer
            if (subscriber.IsWriter && subscriber.Layer > SignalLayer.PreLogic && IsSafetyEnableSignal)
            {
                return CanSubscribeToSignalResult.SafetyEnableCanOnlyBeWrittenToInPreLogic;
            }

            // Signal is written to in the same layer
            if (!subscriber.IsWriter && HasWriter && WriterLayer == subscriber.Layer)
            {
                return CanSubscribeToSignalResult.SignalIsWrittenToInTheSameLayer;
            }

            // Signal is written to in a later layer
            if (!subscriber.IsWriter && HasWriter && WriterLayer > subscriber.Layer)
            {
                return CanSubscribeToSignalResult.SignalIsWrittenToInALaterLayer;
            }

            // And signal can only ever have one writer
            if (subscriber.IsWriter && HasWriter && !subscriber.Equals(Writer))
            {
                return CanSubscribeToSignalResult.WriterAlreadyPresent;
            }

            // All subscribers to the same signal must be "compossible" with each other
            if (Readers.Concat(new[] { Writer }).Where(s => s != null && s != subscriber).Any(s => !(subscriber.IsCompatible(s) && s.IsCompatible(subscriber))))
            {
                return CanSubscribeToSignalResult.Other;
            }            
            return CanSubscribeToSignalResult.Allowed;
        } 
        
        /// <summary>
        /// Registers this subscriber with this signal
        /// </summary>
        public virtual void RegisterSubscriber(ISignalSubscriber subscriber)
        {
            CanSubscribeToSignalResult reason;
            if(!TryRegisterSubscriber(subscriber, out reason))
            {
                throw new UnableToSubscribeException(reason);
            }
        }

        public virtual bool TryRegisterSubscriber(ISignalSubscriber subscriber, out CanSubscribeToSignalResult reason)
        {
            reason = CanSubscribe(subscriber);
            if (reason != CanSubscribeToSignalResult.Allowed)
            {
                return false;
            }

            // CanSubscribe only lets a writer through when there is no writer or it equals the
            // current one, so this never displaces a different writer. The current writer
            // registered again is already attached, so nothing changes.
            if (subscriber.IsWriter)
            {
                if (ReferenceEquals(Writer, subscriber)) { return true; }
                Writer = subscriber;
                subscriber.PropertyChanged += Subscriber_PropertyChanged;
                SubscriberAdded(this, new SubscriberAddedEventArgs(subscriber));
                return true;
            }
            else
            { 
               // HashSet.Add returns false for an existing reader, which is reported as
               // SubscriberAlreadySubscribed instead of raising SubscriberAdded.
               if(readers.Add(subscriber))
                {
                    subscriber.PropertyChanged += Subscriber_PropertyChanged;
                    SubscriberAdded(this, new SubscriberAddedEventArgs(subscriber));
                    return true;
                }
                else
                {
                    reason = CanSubscribeToSignalResult.SubscriberAlreadySubscribed;
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets rid of the subscriber if it exists
        /// </summary>
        public virtual void UnregisterSubscriber(ISignalSubscriber subscriber)
        {
            if(subscriber != null)
            {
                // Removing a handler that was never attached does nothing. The reader and writer
                // checks below run independently of each other.
                subscriber.PropertyChanged -= Subscriber_PropertyChanged;
            }
            if (readers.Remove(subscriber)) // is a reader            
            {
                SubscriberRemoved(this, new SubscriberAddedEventArgs(subscriber));
            }
            if (Writer != null && Writer.Equals(subscriber)) // is a writer
            {
                Writer = null;
                SubscriberRemoved(this, new SubscriberAddedEventArgs(subscriber));
            }
        }
       

        public bool Equals(Signal other)
        {
            return Name.Equals(other.Name, StringComparison.InvariantCulture);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Signal && Equals((Signal)obj);
        }

        public void Dispose()
        {
            // Only raises Removed. Subscribers stay registered.
            Removed(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Any change on any subscriber raises notifications for both the writer and the readers.
        /// </summary>
        private void Subscriber_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Writer));
            RaisePropertyChanged(nameof(Readers));
        }
    }
}
