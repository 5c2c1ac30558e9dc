/*
 * Pressing the button sends the clear-chart command with an empty payload over the robot's HID
 * stream and shows the outcome; on success the button is disabled so the clear is not sent twice.
 */
using System.Windows;
using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// Asks, then clears the chart stored on the robot (FC) and shows the result.
    /// </summary>
    public partial class ClearPosWindow : Window
    {
        private HidStream Robot_Stream;

        public ClearPosWindow(HidStream stream)
        {
            InitializeComponent();
            Robot_Stream = stream;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // A null reply from Exchange is taken to mean the robot did not answer.
            if (UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_CLEAR_CHART, new byte[0]) == null)
            {
                StatusText.Text = "Clearing failed: the robot did not answer.";
                return;
            }
            StatusText.Text = "The robot's chart is cleared.";
            ClearButton.IsEnabled = false;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
