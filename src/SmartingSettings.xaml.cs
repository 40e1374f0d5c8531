/*
 * Displays the simulator's status, mode, sample rate and annotation as four bindable strings. The
 * constructor sets starting text, then subscribes one handler per simulator event. Each handler
 * marshals its string to the UI thread through Dispatcher.Invoke. There a small setter writes the
 * matching dependency property, so the XAML bound through DataContext = this updates.
 */
using System.Windows;
using System.Windows.Controls;

namespace Smarting
{
    /// <summary>
    /// Interaction logic for SmartingSettings.xaml
    /// </summary>
    public partial class SmartingSettings : UserControl
    {
        /// <summary>
        /// Shared signature for the four setters that are invoked through the dispatcher.
        /// </summary>
        public delegate void UpdateTextCallback(string message);

        public static readonly DependencyProperty StatusProperty =
                    DependencyProperty.Register("Status", typeof(string), typeof(SmartingSettings));
        /// <summary>
        /// These are write-only wrappers; the view reads the values through their registered
        /// dependency properties, not through the CLR property.
        /// </summary>
        public string Status
        {
            set { SetValue(StatusProperty, value); }
        }

        public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register("Mode", typeof(string), typeof(SmartingSettings));
        public string Mode
        {
            set { SetValue(ModeProperty, value); }
        }

        public static readonly DependencyProperty SampleRateProperty =
        DependencyProperty.Register("SampleRate", typeof(string), typeof(SmartingSettings));
        public string SampleRate
        {
            set { SetValue(SampleRateProperty, value); }
        }
        public static readonly DependencyProperty AnnotationProperty =
        DependencyProperty.Register("Annotation", typeof(string), typeof(SmartingSettings));
        public string Annotation
        {
            set { SetValue(AnnotationProperty, value); }
        }

        public SmartingSettings()
        {
            InitializeComponent();
            this.DataContext = this;

            // Defaults are set before subscribing, so they show until the first event for each
            // property arrives; Annotation gets no default and starts as null.
            Status = "OFF";
            SampleRate = "500 Hz";
            Mode = "NOT SET";

            SmartingSimulator.Instance.ChangedStatus += new SmartingSimulator.ChangedProp(ChangedStatus);
            SmartingSimulator.Instance.ChangedMode += new SmartingSimulator.ChangedProp(ChangedMode);
            SmartingSimulator.Instance.ChangedSampleRate += new SmartingSimulator.ChangedProp(ChangedSampleRate);
            SmartingSimulator.Instance.ChangedAnnotation += new SmartingSimulator.ChangedProp(Instance_ChangedAnnotation);
        }

        private void UpdateStatus(string message)
        {
            Status = message;
        }

        private void UpdateMode(string message)
        {
            Mode = message;
        }

        private void UpdateSampleRate(string message)
        {
            SampleRate = message;
        }

        private void UpdateAnnotation(string message)
        {
            Annotation = message;
        }

        private void Instance_ChangedAnnotation(string status)
        {
            // Invoke waits until the setter has run on the UI thread, so the raising thread is
            // held for each update.
            this.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateAnnotation), new object[] { status });
        }

        private void ChangedSampleRate(string status)
        {
            this.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateSampleRate), new object[] { status });
        }

        private void ChangedMode(string status)
        {
            this.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateMode), new object[] { status });
        }

        /// <summary>
        /// Receives the same status event that SelectOneCanal uses to lock file selection; here it
        /// only updates the displayed text.
        /// </summary>
        private void ChangedStatus(string status)
        {
            this.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateStatus), new object[] { status });
        }
    }
}
