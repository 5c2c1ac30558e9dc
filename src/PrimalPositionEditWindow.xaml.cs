/*
 * Edits one pose table of 24 servo values, each 0 to 255, through a grid of sliders built in code.
 * Every slider move rewrites the shared Pose buffer and sends all 24 bytes with F0, so the robot
 * follows live. OK sends the table number and the buffer with F3 and only then replaces
 * Downloaded_Primal_Positions. A failed exchange at either step goes through Fail, which sets
 * IsError and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// Edits one of the robot's stored pose tables (0 default, 1 jeep, 2 walk): each change moves
    /// the robot live (F0), OK writes the table (F3).
    /// </summary>
    public partial class PrimalPositionEditWindow : Window
    {
        /// <summary>
        /// Set when a HID exchange failed; the window is then closed.
        /// </summary>
        public bool IsError;
        /// <summary>
        /// The pose written by OK; a copy of the given pose otherwise.
        /// </summary>
        public double[] Downloaded_Primal_Positions;

        private HidStream Robot_Stream;
        private byte Table_Number;
        /// <summary>
        /// Holds the current value of each servo as the sliders show it; F0 and F3 both send it
        /// whole.
        /// </summary>
        private byte[] Pose = new byte[24];

        /// <summary>
        /// The standard default pose.
        /// </summary>
        public PrimalPositionEditWindow(HidStream stream, double[] pose, bool isSet, double[] proof, int a, int b)
            : this(stream, pose, 0, "Default pose")
        {
        }

        /// <summary>
        /// The walk pose.
        /// </summary>
        public PrimalPositionEditWindow(HidStream stream, double[] walkPose, double[] proof)
            : this(stream, walkPose, 2, "Walk pose")
        {
        }

        /// <summary>
        /// Shared by the public constructors and the jeep subclass; table is the byte OK puts in
        /// front of the pose, 0, 2 or 1 as they pass it.
        /// </summary>
        protected PrimalPositionEditWindow(HidStream stream, double[] pose, byte table, string title)
        {
            InitializeComponent();
            Robot_Stream = stream;
            Table_Number = table;
            Title = title;
            // Cancel and a failure leave this copy in place, so the result equals the given pose
            // unless OK succeeds.
            Downloaded_Primal_Positions = (double[])pose.Clone();
            #region One slider a servo
            for (int i = 0; i < 24; i++)
            {
                // The cast drops the fraction, so 127.9 starts the slider at 127; pose must hold
                // at least 24 values.
                Pose[i] = (byte)pose[i];
                Slider slider = new Slider();
                slider.Minimum = 0;
                slider.Maximum = 255;
                slider.Value = Pose[i];
                slider.IsSnapToTickEnabled = true;
                slider.TickFrequency = 1;
                slider.Width = 160;
                slider.Tag = i;
                TextBlock value = new TextBlock();
                value.Width = 30;
                value.TextAlignment = TextAlignment.Right;
                Binding valueBinding = new Binding("Value");
                valueBinding.Source = slider;
                value.SetBinding(TextBlock.TextProperty, valueBinding);
                // Subscribed only after Value is set above, so building the grid sends no F0 to
                // the robot.
                slider.ValueChanged += Slider_ValueChanged;
                StackPanel row = new StackPanel();
                row.Orientation = Orientation.Horizontal;
                row.Margin = new Thickness(0, 2, 16, 2);
                TextBlock name = new TextBlock();
                name.Text = "Servo " + (i + 1);
                name.Width = 60;
                row.Children.Add(name);
                row.Children.Add(slider);
                row.Children.Add(value);
                ServoGrid.Children.Add(row);
            }
            #endregion
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            // Snapping to ticks of 1 keeps Value whole, so the cast loses nothing; Tag is the
            // servo index set in the constructor.
            Pose[(int)slider.Tag] = (byte)slider.Value;
            if (UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_WRITE_POSE, Pose) == null)
            {
                Fail();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // F3 layout: byte 0 is the table number and bytes 1 to 24 the pose, e.g. the jeep
            // window sends 01 and then its 24 servo bytes.
            byte[] payload = new byte[25];
            payload[0] = Table_Number;
            Pose.CopyTo(payload, 1);
            if (UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_WRITE_DEFAULT, payload) == null)
            {
                Fail();
                return;
            }
            Downloaded_Primal_Positions = new double[24];
            Pose.CopyTo(Downloaded_Primal_Positions, 0);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Fail()
        {
            IsError = true;
            Close();
        }
    }
}
