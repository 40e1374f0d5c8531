/*
 * Shows the on/off state of 24 channels as brushes. The constructor subscribes to the simulator's
 * channel-change event and starts with every entry white. Each event hands over three bytes, which
 * are unpacked bit by bit into a fresh 24-brush array. That array is then assigned on the UI
 * thread, so the XAML bound to CanalColors repaints.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Smarting
{
    /// <summary>
    /// Interaction logic for CanalSelection.xaml
    /// </summary>
    public partial class CanalSelection : UserControl
    {
        public delegate void ChangeStatusDelegate(Brush[] colors);

        public static readonly DependencyProperty CanalColorsProperty =
        DependencyProperty.Register("CanalColors", typeof(Brush[]), typeof(CanalSelection));
        private Brush[] CanalColors
        {
            get { return (Brush[])GetValue(CanalColorsProperty); }
            set { SetValue(CanalColorsProperty, value); }
        }

        public CanalSelection()
        {
            InitializeComponent();

            SmartingSimulator.Instance.ChangedCanals += new SmartingSimulator.ChangedCanal(Instance_ChangedCanals);

            // All 24 channels start white, the same colour a clear bit produces.
            CanalColors = new Brush[24];

            for (int i = 0; i < CanalColors.Length; i++)
            {
                CanalColors[i] = Brushes.White;
            }

            this.DataContext = this;
        }

        private void ChangeStatusFunction(Brush[] colors)
        {
            CanalColors = colors;
        }

        private void Instance_ChangedCanals(byte canal1, byte canal2, byte canal3)
        {
            // Bit j of canal1 maps to index j, canal2 to j+8 and canal3 to j+16; for example
            // canal1 = 5 (binary 00000101) marks indices 0 and 2 green, and canal2 = 3 marks
            // indices 8 and 9 green.
            Brush[] tempBrushes = new Brush[24];

                for (byte j = 0; j < 8; j++)
                {
                    if ((((canal1)>>j)&1)==1)
                    {
                        tempBrushes[j] = Brushes.Green;
                    }
                    else
                    {
                        tempBrushes[j] = Brushes.White;
                    }
                }

                for (byte j = 0; j < 8; j++)
                {
                    if ((((canal2) >> j) & 1) == 1)
                    {
                        tempBrushes[j+8] = Brushes.Green;
                    }
                    else
                    {
                        tempBrushes[j+8] = Brushes.White;
                    }
                }

                for (byte j = 0; j < 8; j++)
                {
                    if ((((canal3) >> j) & 1) == 1)
                    {
                        tempBrushes[j+16] = Brushes.Green;
                    }
                    else
                    {
                        tempBrushes[j+16] = Brushes.White;
                    }
                }

            // A new array is built and swapped in whole on the dispatcher thread, and Invoke
            // blocks the raising thread until the assignment is done.
            this.Dispatcher.Invoke(new ChangeStatusDelegate(ChangeStatusFunction), new object[] { tempBrushes });
        }
    }
}
