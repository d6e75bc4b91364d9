using TalnoLia.Events;
using TalnoLia.Helper;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TalnoLia.SubUserControls
{
    public partial class ComboBoxUserControl : UserControl
    {
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;

        private void OnExceptionDetected(ExceptionEventArgs e)
        {
            ExceptionDetected?.Invoke(this, e);
        }

        private void OnExceptionDetected(Exception e)
        {
            var arg = new ExceptionEventArgs
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };

            ExceptionDetected?.Invoke(this, arg);
        }

        /// <summary>
        /// The inner ComboBox's args are passed on unchanged, so e.Source and e.OriginalSource
        /// point at the inner ComboBox while sender is this control.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChangedSystemEvent;

        private void OnSelectionChangedSystemEvent(SelectionChangedEventArgs e)
        {
            SelectionChangedSystemEvent?.Invoke(this, e);
        }

        public ComboBoxUserControl()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get => comboBoxDropdown.ItemsSource;
            set => comboBoxDropdown.ItemsSource = value;
        }

        public object SelectedItem
        {
            get => comboBoxDropdown.SelectedItem;
            set => comboBoxDropdown.SelectedItem = value;
        }

        /// <summary>
        /// Setting SelectedItem or SelectedIndex from code also raises SelectionChangedSystemEvent,
        /// because every change of the inner ComboBox is forwarded.
        /// </summary>
        public int SelectedIndex
        {
            get => comboBoxDropdown.SelectedIndex;
            set => comboBoxDropdown.SelectedIndex = value;
        }

        private void ComboBoxDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionChangedSystemEvent(e);
        }
    }
}
