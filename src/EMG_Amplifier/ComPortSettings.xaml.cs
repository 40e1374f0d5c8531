/*
 * Lets the user pick a serial port and toggle the simulator's connection to it, binding its own
 * dependency properties through DataContext = this. A click connects through the SmartingSimulator
 * singleton and locks the controls, and a second click disconnects and unlocks them. The
 * simulator's Disconnect event also unlocks them, which includes the case where a connect attempt
 * fails.
 */
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace Smarting
{
	/// <summary>
	/// Interaction logic for ComPortSettings.xaml
	/// </summary>
	public partial class ComPortSettings : UserControl
	{
		public ObservableCollection<string> Ports { get; set; }
		public string SelectedPort { get; set; }

		/// <summary>
		/// Decides which way the next button click goes; only Button_Click changes it.
		/// </summary>
		bool connected;

		public bool EnableAll {
			set { SetValue(EnableAllProperty, value); }
		}

		public bool CanSelectPort {
			set { SetValue(CanSelectPortProperty, value); }
		}

		public ObservableCollection<string> ItemsPorts {
			set { SetValue(ItemsPortsProperty, value); }
		}

		public ComPortSettings()
		{
			SmartingSimulator.Instance.Disconnect += Instance_Disconnect;
			Ports = new ObservableCollection<string>(SerialPort.GetPortNames());
			ItemsPorts = Ports;
			EnableAll = true;
			CanSelectPort = true;
			InitializeComponent();
			this.DataContext = this;
		}

		private void Instance_Disconnect(string status)
		{
			EnableAll = true;
			CanSelectPort = true;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (!connected) {
				EnableAll = false;
				CanSelectPort = false;
				SmartingSimulator.Instance.connect(SelectedPort);
				connected = true;
			} else {
				SmartingSimulator.Instance.disconnect();
				connected = false;
				CanSelectPort = true;
				EnableAll = true;
			}
		}

		public static readonly DependencyProperty EnableAllProperty =
			DependencyProperty.Register("EnableAll", typeof(bool), typeof(ComPortSettings));

		public static readonly DependencyProperty CanSelectPortProperty =
			DependencyProperty.Register("CanSelectPort", typeof(bool), typeof(ComPortSettings));

		public static readonly DependencyProperty ItemsPortsProperty =
			DependencyProperty.Register("ItemsPorts", typeof(ObservableCollection<string>), typeof(ComPortSettings));

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			// Re-reads the system port names and replaces the whole collection, so the bound list
			// shows ports attached since startup; SelectedPort is left as it was.
			Ports = new ObservableCollection<string>(SerialPort.GetPortNames());
			ItemsPorts = Ports;
		}
	}
}
