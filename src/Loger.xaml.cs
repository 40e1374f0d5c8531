/*
 * Carries log messages from anywhere in the program to an on-screen list. Callers pass text to the
 * Log singleton, which raises NewLogResived under a lock. The Loger control subscribes in its
 * constructor and marshals each message to its UI thread. There it inserts the message with a
 * timestamp at the top of an observable collection, so the newest entry appears first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Smarting
{
    internal class Log
    {
        public delegate void NewLog(string log, bool error = false);
        public event NewLog NewLogResived;

        private static Log _instance;
        private object threadSafe;

        public static Log Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Log();
                }

                return _instance;
            }
        }

        private Log()
        {
            threadSafe = new object();
        }

        public void addNewLog(string log)
        {
            // The lock makes concurrent callers raise the event one at a time; the error flag is
            // never passed here, so handlers always receive false.
            lock (threadSafe)
            {
                if (NewLogResived != null)
                {
                    NewLogResived(log);
                }
            }
        }
    }

    /// <summary>
    /// Interaction logic for Loger.xaml
    /// </summary>
    public partial class Loger : UserControl, INotifyPropertyChanged
    {
        public delegate void UpdateTextCallback(string message);

        public ObservableCollection<String> TextLogs { get; set; }

        private void UpdateText(string message)
        {
            // Inserting at index 0 keeps the list newest-first, and the ObservableCollection
            // notifies the bound view, which has to happen on the UI thread.
            TextLogs.Insert(0, DateTime.Now.ToString()+ " - " + message);
        }

        public Loger()
        {
            InitializeComponent();
            this.DataContext = this;
            TextLogs = new ObservableCollection<String>();

            TextLogs.Insert(0, DateTime.Now.ToString() + " - " + "Init");

            Log.Instance.NewLogResived += new Log.NewLog(Instance_NewLogResived);
        }

        private void Instance_NewLogResived(string log, bool error = false)
        {
            this.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateText), new object[] { log });
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
