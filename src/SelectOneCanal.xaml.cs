/*
 * Lets the user pick a CSV file and enables further selection once one is chosen. CanSelectFile
 * gates the file picker and CanSelect gates selection. A simulator status event disables file
 * picking while the status is "ON" and re-enables it otherwise. Each time, CanSelect is restored
 * from whether a file was picked. The chosen path is passed to the simulator both when it is
 * picked and when a radio button is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Smarting
{
    /// <summary>
    /// Interaction logic for SelectOneCanal.xaml
    /// </summary>
    public partial class SelectOneCanal : UserControl
    {
        public delegate void UpdateBoolCallback(bool status);

        /// <summary>
        /// Remembers the last dialog outcome so that status changes can restore CanSelect.
        /// </summary>
        private bool fileSelected = false;

        public static readonly DependencyProperty CanSelectProperty =
                    DependencyProperty.Register("CanSelect", typeof(bool), typeof(SelectOneCanal));
        public bool CanSelect
        {
            set { SetValue(CanSelectProperty, value); }
        }

        public static readonly DependencyProperty CanSelectFileProperty =
             DependencyProperty.Register("CanSelectFile", typeof(bool), typeof(SelectOneCanal));
        public bool CanSelectFile
        {
            set { SetValue(CanSelectFileProperty, value); }
        }

        public SelectOneCanal()
        {
            InitializeComponent();
            this.DataContext = this;
            SmartingSimulator.Instance.ChangedStatus += new SmartingSimulator.ChangedProp(Instance_ChangedStatus);
            CanSelectFile = true;
        }

        private void UpdateCanSelectFile(bool status)
        {
            CanSelectFile = status;
        }

        private void UpdateCanSelect(bool status)
        {
            CanSelect = status;
        }

        private void Instance_ChangedStatus(string status)
        {
            // Any status other than exactly "ON" (case-sensitive) is treated as off.
            if (status.Equals("ON"))
            {
                // Both updates go through Dispatcher.Invoke because they set dependency
                // properties, which must be changed on the control's own thread.
                this.Dispatcher.Invoke(new UpdateBoolCallback(UpdateCanSelectFile), new object[] { false });
                this.Dispatcher.Invoke(new UpdateBoolCallback(UpdateCanSelect), new object[] { fileSelected });
            }
            else
            {
                this.Dispatcher.Invoke(new UpdateBoolCallback(UpdateCanSelectFile), new object[] { true });
                this.Dispatcher.Invoke(new UpdateBoolCallback(UpdateCanSelect), new object[] { fileSelected });
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "CSV files (.csv)|*.csv";
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                string filepath = openFileDialog.FileName;
                FileNameTextBox.Text = filepath;
                fileSelected = true;
                CanSelect = fileSelected;
                SmartingSimulator.Instance.setCurrnetFile(filepath);
            }
            else
            {
                // Cancelling the dialog disables selection even though an earlier path may still
                // be shown in the text box.
                fileSelected = false;
                CanSelect = fileSelected;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Resends the path currently shown in the text box.
            SmartingSimulator.Instance.setCurrnetFile(FileNameTextBox.Text);
        }
    }
}
