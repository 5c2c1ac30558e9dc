using System.Windows;
using System.Windows.Controls;

namespace WPFPriviRel
{
    /// <summary>
    /// Chooses the remote key an Instruct block answers, its music and its delay (modal).
    /// </summary>
    public partial class InstructPosWindow : Window
    {
        #region public member
        /// <summary>
        /// True unless OK closed the window with valid values.
        /// </summary>
        public bool Is_Canceled = true;
        /// <summary>
        /// Key code 0-24: 0-11 digits, 12 Up, 13 Down, 14 Left, 15 Right, 16 Menu, 17-24 ports 1-8.
        /// </summary>
        public int Instruct_Pos_Number;
        public int Music_Bit, Music_State, Delay;
        #endregion

        /// <summary>
        /// Starts from the block's values; modeCode is the robot mode (always 1).
        /// </summary>
        public InstructPosWindow(int instructNo, int modeCode, int musicNumber, int musicState, int delay)
        {
            InitializeComponent();
            for (int i = 0; i < 12; i++)
            {
                KeyBox.Items.Add(i.ToString());
            }
            KeyBox.Items.Add("Up");
            KeyBox.Items.Add("Down");
            KeyBox.Items.Add("Left");
            KeyBox.Items.Add("Right");
            KeyBox.Items.Add("Menu");
            for (int i = 1; i <= 8; i++)
            {
                KeyBox.Items.Add("Port " + i);
            }
            if (instructNo >= 0 && instructNo < 25)
            {
                KeyBox.SelectedIndex = instructNo;
            }
            MusicStateBox.Text = musicState.ToString();
            MusicNumberBox.Text = musicNumber.ToString();
            DelayBox.Text = delay.ToString();
        }

        /// <summary>
        /// Starts from the defaults of an unset block: key 0, music state 3, music number 63504, delay 0.
        /// </summary>
        public InstructPosWindow(int modeCode) : this(0, modeCode, 63504, 3, 0)
        {
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            int musicState, musicNumber, delay;
            if (KeyBox.SelectedIndex < 0
                || !Read_Box(MusicStateBox, 255, out musicState)
                || !Read_Box(MusicNumberBox, 65535, out musicNumber)
                || !Read_Box(DelayBox, 65535, out delay))
            {
                return;
            }
            Instruct_Pos_Number = KeyBox.SelectedIndex;
            Music_State = musicState;
            Music_Bit = musicNumber;
            Delay = delay;
            Is_Canceled = false;
            DialogResult = true;
        }

        /// <summary>
        /// A whole number from 0 to max; else the box is focused and false returned.
        /// </summary>
        private static bool Read_Box(TextBox box, int max, out int value)
        {
            if (int.TryParse(box.Text.Trim(), out value) && value >= 0 && value <= max)
            {
                return true;
            }
            box.Focus();
            box.SelectAll();
            return false;
        }
    }
}
