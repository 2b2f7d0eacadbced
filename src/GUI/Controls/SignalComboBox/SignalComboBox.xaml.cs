/*
 * A combo box control that lists signals from a SignalsViewModel. Optional additional items are
 * placed ahead of the signals with a delimiter between them, all inside a sorted collection view
 * over a private list. The list is rebuilt in full when Signals, AdditionalItemsSource or
 * SignalSubscriber change, and is patched item by item when Signals.Items raises add or remove
 * events. SelectedItem is kept in step with the inner comboBox in both directions, and
 * updateSignalInternal mutes the selection handler while the control changes the list or inner
 * selection itself. The same file holds the item sort order, a style selector and an is-enabled
 * converter for the items.
 */
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.GUI.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SafeIOConfigurator.GUI.Controls.SignalComboBox
{
    /// <summary>
    /// Interaction logic for SignalComboBox.xaml
    /// </summary>
    public partial class SignalComboBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A view over allSignals sorted by SignalSorter. Because a List&lt;T&gt; raises no change
        /// notifications, every change to allSignals is followed by Refresh.
        /// </summary>
        public ICollectionView AllSignals { get; private set; }

        private List<Object> allSignals;
        /// <summary>
        /// Set while the control itself changes the list or the inner selection. While it is true,
        /// ComboBox_SelectionChanged ignores those changes so they do not overwrite SelectedItem.
        /// </summary>
        private bool updateSignalInternal;

        #region Dependency Properties

        static void OnPropertyChangedUpdateSignals(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SignalComboBox signalComboBox = d as SignalComboBox;
            if (signalComboBox != null)
            {
                signalComboBox.UpdateSignals();
            }
        }

        /// <summary>
        /// When the view model is replaced, the old Items collection is unsubscribed and the new
        /// one subscribed before the list is rebuilt. This way only the current collection drives
        /// incremental updates.
        /// </summary>
        public static readonly DependencyProperty SignalsProperty = DependencyProperty.Register("Signals", typeof(SignalsViewModel), typeof(SignalComboBox), new PropertyMetadata(null, new PropertyChangedCallback(OnSignalsChanged)));
        public SignalsViewModel Signals { get => (SignalsViewModel)GetValue(SignalsProperty); set => SetValue(SignalsProperty, value); }
        static void OnSignalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SignalComboBox signalComboBox = d as SignalComboBox;
            if (signalComboBox != null)
            {
                signalComboBox.UnRegisterSignalsEvents(e.OldValue as SignalsViewModel);
                signalComboBox.RegisterSignalsEvents();
                signalComboBox.UpdateSignals();
            }
        }

        /// <summary>
        /// Changing the additional items triggers a full rebuild, since they sit at the head of the
        /// list with the delimiter.
        /// </summary>
        public static readonly DependencyProperty AdditionalItemsSourceProperty = DependencyProperty.Register("AdditionalItemsSource", typeof(IEnumerable<IAdditionalItemSignalComboBox>), typeof(SignalComboBox), new PropertyMetadata(null, OnPropertyChangedUpdateSignals));
        public IEnumerable<IAdditionalItemSignalComboBox> AdditionalItemsSource { get => (IEnumerable<IAdditionalItemSignalComboBox>)GetValue(AdditionalItemsSourceProperty); set => SetValue(AdditionalItemsSourceProperty, value); }

        /// <summary>
        /// Changes reach UpdateSelectedItem, which selects the value in the inner combo box only if
        /// the list contains it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(SignalComboBox), new PropertyMetadata(null, OnSelectedItemChanged));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SignalComboBox signalComboBox = d as SignalComboBox;
            if (signalComboBox != null)
            {
                signalComboBox.UpdateSelectedItem();
            }
        }

        /// <summary>
        /// Changing the subscriber also triggers a full rebuild, which raises the change
        /// notification for IsWriteOperation.
        /// </summary>
        public static readonly DependencyProperty SignalSubscriberProperty = DependencyProperty.Register("SignalSubscriber", typeof(ISignalSubscriber), typeof(SignalComboBox), new PropertyMetadata(null, OnPropertyChangedUpdateSignals));

        public ISignalSubscriber SignalSubscriber { get => (ISignalSubscriber)GetValue(SignalSubscriberProperty); set => SetValue(SignalSubscriberProperty, value); }
        #endregion

        #region Events
        /// <summary>
        /// Starts with an empty handler so the event can be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion

        #region

        /// <summary>
        /// Depends on SignalSubscriber, so its change notification is raised from UpdateSignals and
        /// not from a setter.
        /// </summary>
        public bool IsWriteOperation => SignalSubscriber != null && SignalSubscriber.IsWriter;

        #endregion


        public SignalComboBox()
        {
            this.allSignals = new List<Object>();
            // The default view of a List<T> is a ListCollectionView, which the cast on the next
            // line relies on to set the custom sort.
            this.AllSignals = System.Windows.Data.CollectionViewSource.GetDefaultView(allSignals);
            ((ListCollectionView)this.AllSignals).CustomSort = new SignalSorter(this);
            InitializeComponent();
        }

        private void RegisterSignalsEvents()
        {
            if (this.Signals != null && this.Signals.Items != null)
            {
                this.Signals.Items.CollectionChanged += Signals_CollectionChanged;
            }
        }
        private void UnRegisterSignalsEvents(SignalsViewModel oldValue)
        {
            if (oldValue != null && oldValue.Items != null)
            {
                oldValue.Items.CollectionChanged -= Signals_CollectionChanged;
            }
        }

        private void Signals_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove are mirrored item by item with the selection handler muted, and the
            // selection is restored once the flag is cleared. Any other action, such as Reset,
            // Replace or Move, falls back to a full rebuild.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                try
                {
                    this.updateSignalInternal = true;
                    foreach (var signal in e.NewItems)
                    {
                        this.allSignals.Add(signal);
                    }
                    this.AllSignals.Refresh();
                }
                finally
                {
                    this.updateSignalInternal = false;
                }
                UpdateSelectedItem();
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                try
                {
                    this.updateSignalInternal = true;
                    foreach (var signal in e.OldItems)
                    {
                        this.allSignals.Remove(signal);
                    }
                    this.AllSignals.Refresh();
                }
                finally
                {
                    this.updateSignalInternal = false;
                }
                UpdateSelectedItem();
            }
            else
            {
                UpdateSignals();
            }
        }

        /// <summary>
        /// Rebuilds from scratch. A null Signals leaves the list empty, even when additional items
        /// are set. The delimiter is added only when at least one additional item exists, so the
        /// order is additional items, delimiter, then signals, which the sorter keeps.
        /// </summary>
        private void UpdateSignals()
        {
            this.allSignals.Clear();
            if(this.Signals == null)
            {
                this.AllSignals.Refresh();
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsWriteOperation)));
                return;
            }
            if (this.AdditionalItemsSource != null 
                && this.AdditionalItemsSource.Any())
            {
                this.allSignals.AddRange(this.AdditionalItemsSource.Cast<object>());
                this.allSignals.Add(new DelimiterAdditionalItem());
            }
            this.allSignals.AddRange(this.Signals.Items);

            this.AllSignals.Refresh();
            UpdateSelectedItem();
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsWriteOperation)));
        }

        /// <summary>
        /// Only user-driven, non-null selections are pushed out. Clearing the inner selection never
        /// clears SelectedItem.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.updateSignalInternal)
            {
                return;
            }
            if (this.comboBox.SelectedItem != null)
            {
                this.SelectedItem = this.comboBox.SelectedItem;
            }
        }

        /// <summary>
        /// When SelectedItem is not in the list, only the inner selection is cleared and the
        /// property keeps its value. The same item is then selected again if a later add brings it
        /// back into the list.
        /// </summary>
        private void UpdateSelectedItem()
        {
            try
            {
                this.updateSignalInternal = true;
                if (this.AllSignals.Contains(this.SelectedItem))
                {
                    this.comboBox.SelectedItem = this.SelectedItem;
                }
                else
                {
                    this.comboBox.SelectedItem = null;
                }
            }
            finally
            {
                this.updateSignalInternal = false;
            }
        }
        private class SignalSorter : IComparer
        {
            SignalComboBox comboBox;
            public SignalSorter(SignalComboBox comboBox)
            {
                this.comboBox = comboBox;
            }

            /// <summary>
            /// The resulting order is additional items first, then the delimiter, then signals. The
            /// type checks run in that order so that every pair involving a non-signal item is
            /// settled before the signal casts below.
            /// </summary>
            public int Compare(object x, object y)
            {
                if(x is IAdditionalItemSignalComboBox)
                {
                    return CompareWithAdditionalItem((IAdditionalItemSignalComboBox)x, y, 1);
                }
                if(y is IAdditionalItemSignalComboBox)
                {
                    return CompareWithAdditionalItem((IAdditionalItemSignalComboBox)y, x, -1);
                }
                if(x is DelimiterAdditionalItem)
                {
                    return CompareWithDelimiter((DelimiterAdditionalItem)x, y, 1);
                }
                if(y is DelimiterAdditionalItem)
                {
                    return CompareWithDelimiter((DelimiterAdditionalItem)y, x, -1);
                }
                // x and y are SignalViewModels...
                SignalViewModel signalX = (SignalViewModel)x;
                SignalViewModel signalY = (SignalViewModel)y;
                // The comparison is passed on to CompareSignals, which ranks signals by device
                // writer, then device reader, then name.
                return CompareSignals(signalX, signalY);
                
            }

            /// <summary>
            /// Signals written by a device come first, ordered by that device's offset. Signals
            /// read by a device come next, ordered by the offset of the first device reader. All
            /// others follow by name. For example, writers at offsets 3 and 7 compare as
            /// 3.CompareTo(7), which is negative, so offset 3 sorts first.
            /// </summary>
            private int CompareSignals(SignalViewModel x, SignalViewModel y)
            {
                if (x.IsDeviceWriter)
                {
                    var xDevice = (DeviceSignalSubscriber)x.SignalDataModel.Writer;
                    if (y.IsDeviceWriter)
                    {
                        var yDevice = (DeviceSignalSubscriber)y.SignalDataModel.Writer;
                        return xDevice.Offset.CompareTo(yDevice.Offset);
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (y.IsDeviceWriter)
                {
                    return 1;
                }
                if (x.IsDeviceReader)
                {
                    var xDevice = (DeviceSignalSubscriber)x.SignalDataModel.Readers.First(s => s is DeviceSignalSubscriber);
                    if (y.IsDeviceReader)
                    {
                        var yDevice = (DeviceSignalSubscriber)y.SignalDataModel.Readers.First(s => s is DeviceSignalSubscriber);
                        return xDevice.Offset.CompareTo(yDevice.Offset);
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (y.IsDeviceReader)
                {
                    return 1;
                }
                return x.Name.CompareTo(y.Name);
            }

            /// <summary>
            /// sign is 1 when the delimiter was x and -1 when it was y. Example: a delimiter as x
            /// against an additional item gives 1, so the delimiter sorts after the item. Against a
            /// signal it gives -1, so the delimiter sorts before the signal.
            /// </summary>
            private int CompareWithDelimiter(DelimiterAdditionalItem x, object y, int sign)
            {
                if (y is IAdditionalItemSignalComboBox)
                {
                    return sign;
                }
                else
                {
                    return -1 * sign;
                }
            }

            /// <summary>
            /// Two additional items are ordered by their ToString text, while anything outside
            /// AdditionalItemsSource sorts after the additional item. sign flips the result when
            /// the additional item was the y argument.
            /// </summary>
            private int CompareWithAdditionalItem(IAdditionalItemSignalComboBox additionalItem, object y, int sign)
            {
                if (comboBox.AdditionalItemsSource.Contains(y))
                {
                    return additionalItem.ToString().CompareTo(y.ToString()) * sign;
                }
                else
                {
                    return -1 * sign;
                }
            }
        }
    }

    class SignalComboboxItemContainerStyleSelector : StyleSelector
    {
        public Style SignalStyle { get; set; }
        public Style AdditionalItemStyle { get; set; }

        /// <summary>
        /// Items that are neither signals nor additional items, such as the delimiter, get the base
        /// selector's result.
        /// </summary>
        public override Style SelectStyle(object item, System.Windows.DependencyObject container)
        {
            if (item is SignalViewModel)
            {
                return SignalStyle;
            }
            if (item is IAdditionalItemSignalComboBox)
            {
                return AdditionalItemStyle;
            }
            return base.SelectStyle(item, container);
        }
    }


    /// <summary>
    /// The values are expected as the list item, the subscriber the combo box is editing, and a
    /// signal to compare against. Any exception during the check yields false, which disables the
    /// item.
    /// </summary>
    class SignalComboBoxItemIsEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Length < 2)
                {
                    return false;
                }
                SignalViewModel signalViewModel = values[0] as SignalViewModel;
                ISignalSubscriber signalSubscriber = values[1] as ISignalSubscriber;
                SignalViewModel compareSignal = values[2] as SignalViewModel;

                if (signalViewModel != null && signalSubscriber != null)
                {
                    // A signal is enabled if the subscriber may subscribe to it, or if it is the
                    // compared signal, which keeps that signal selectable even when subscribing is
                    // not allowed.
                    return signalViewModel.SignalDataModel.CanSubscribe(signalSubscriber) == CanSubscribeToSignalResult.Allowed || signalViewModel == compareSignal;
                }
                IAdditionalItemSignalComboBox additionalItemSignalComboBox = values[0] as IAdditionalItemSignalComboBox;

                if (additionalItemSignalComboBox != null)
                {
                    return additionalItemSignalComboBox.IsEnabled;
                }
                // Items that are neither signals with a subscriber nor additional items, such as
                // the delimiter, are reported as enabled.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The binding is one-way only, so converting back is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
