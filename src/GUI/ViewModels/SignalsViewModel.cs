/*
 * Keeps a list of view models for the visible signals in step with the Signals data model, adding
 * and removing entries as the data model's item list raises Added and Removed. Visibility is
 * checked only when a signal is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Common.Collections;
using SafeIOConfigurator.DataModels;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.Events;

namespace SafeIOConfigurator.GUI.ViewModels
{
    public class SignalsViewModel
    {
        private NotificationList<SignalViewModel> items;
        public NotificationEnumerable<SignalViewModel> Items
        {
            get
            {
                return items;
            }
        }

        public Signals SignalsDataModel { get; private set; }

        public SignalsViewModel(Signals signals)
        {
            SignalsDataModel = signals;

            items = new NotificationList<SignalViewModel>(int.MaxValue, true);

            signals.Items.Added += (o, a) => AddRange(a.Items);
            signals.Items.Removed += (o, a) => RemoveRange(a.Items);
            // Existing signals are wrapped after the handlers are attached; the exposed Items is
            // read-only for callers.
            AddRange(signals.Items);
        }

        private void RemoveRange(IEnumerable<Signal> list)
        {
            // Entries are matched by data-model reference, not by name.
            foreach (Signal s in list)
                items.Remove(Items.FirstOrDefault(vm => vm.SignalDataModel == s));
        }

        private void AddRange(IEnumerable<Signal> list)
        {
            items.AddRange(list.Where(s => s.IsVisible).Select(s => new SignalViewModel(s)));
        }

        public bool TryGetSignal(string signalName, out SignalViewModel signal)
        {
            // An exact, case-sensitive name match over the visible signals only; the first match
            // is returned.
            signal = Items.FirstOrDefault(vm => vm.Name.Equals(signalName));
            return (signal != null);
        }
    }
}
