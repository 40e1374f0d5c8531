using System.Windows;

namespace Smarting
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		private void SelectData_Loaded(object sender, RoutedEventArgs e)
		{
			
		}
	}
}
