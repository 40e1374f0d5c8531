/*
 * Small indicator control that holds a channel number string and a brush as dependency properties;
 * because the DataContext is the control itself, its XAML binds to them by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Smarting
{
    /// <summary>
    /// Interaction logic for CanalEnableIndication.xaml
    /// </summary>
    public partial class CanalEnableIndication : UserControl
    {
        public static readonly DependencyProperty NumberProperty =
                    DependencyProperty.Register("Number", typeof(string), typeof(CanalEnableIndication));
        /// <summary>
        /// Only a setter is exposed, so bindings read the value through NumberProperty rather than
        /// through this wrapper.
        /// </summary>
        public string Number
        {
            set { SetValue(NumberProperty, value); }
        }

        public static readonly DependencyProperty CanalOnProperty =
             DependencyProperty.Register("CanalOn", typeof(Brush), typeof(CanalEnableIndication));
        public Brush CanalOn
        {
            set { SetValue(CanalOnProperty, value); }
        }


        public CanalEnableIndication()
        {
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
