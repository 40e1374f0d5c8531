using System.Windows;
using System.Windows.Controls;

namespace Smarting
{
    /// <summary>
    /// Interaction logic for SelectData.xaml
    /// </summary>
    public partial class SelectData : UserControl
    {
        /// <summary>
        /// Holds no logic beyond loading its XAML, and sets no data context.
        /// </summary>
        public SelectData()
        {
            InitializeComponent();
        }
    }
}
