using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// Pose editor shown in CoverContent: 24 absolute servo values (0-255), speed, delay and music.
    /// With a stream every change moves the robot (F0); free mode loosens the servos (F2), reads them
    /// back on "Record" (F1) and locks them again on leaving (F6).
    /// </summary>
    public partial class PositionEditControl : UserControl
    {
        #region Event
        public delegate void ExitEventHandler(object sender, ExitEventArgs e);

        /// <summary>
        /// Type 1 OK on a block, 2 left keeping only the live pose, 3 a new block from free mode
        /// (the editor stays open), 4 HID failure (the stream is no longer used).
        /// </summary>
        public event ExitEventHandler ExitEvent;

        public class ExitEventArgs : EventArgs
        {
            public int Type;
            /// <summary>
            /// 24 servo values relative to proof (value - proof[i]).
            /// </summary>
            public double[] Positions;
            public int Speed, Delay, MusicState, MusicNumber;
        }
        #endregion

        #region private member
        private Slider[] Servo_Sliders = new Slider[24];
        private TextBlock[] Servo_Values = new TextBlock[24];
        private HidStream Stream_In_Use;
        private double[] Proof = new double[24];
        // 0 nothing open, 1 editing a block, 2 free mode
        private int Open_Mode = 0;
        // Counts openings, so a deferred failure of an earlier one is dropped
        private int Session = 0;
        // Set while the sliders are filled from code, so nothing is sent
        private bool Is_Loading = false;
        #endregion

        public PositionEditControl()
        {
            InitializeComponent();
            for (int i = 0; i < 24; i++)
            {
                Grid cell = new Grid();
                cell.Margin = new Thickness(4, 2, 4, 2);
                ColumnDefinition nameColumn = new ColumnDefinition();
                nameColumn.Width = new GridLength(56);
                ColumnDefinition valueColumn = new ColumnDefinition();
                valueColumn.Width = new GridLength(32);
                cell.ColumnDefinitions.Add(nameColumn);
                cell.ColumnDefinitions.Add(new ColumnDefinition());
                cell.ColumnDefinitions.Add(valueColumn);

                TextBlock name = new TextBlock();
                name.Text = "Servo " + (i + 1);
                name.VerticalAlignment = VerticalAlignment.Center;

                Slider slider = new Slider();
                slider.Minimum = 0;
                slider.Maximum = 255;
                slider.TickFrequency = 1;
                slider.IsSnapToTickEnabled = true;
                slider.SmallChange = 1;
                slider.LargeChange = 10;
                slider.VerticalAlignment = VerticalAlignment.Center;
                slider.Tag = i;
                slider.ValueChanged += Servo_ValueChanged;
                Grid.SetColumn(slider, 1);

                TextBlock value = new TextBlock();
                value.Text = "0";
                value.TextAlignment = TextAlignment.Right;
                value.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(value, 2);

                cell.Children.Add(name);
                cell.Children.Add(slider);
                cell.Children.Add(value);
                ServoGrid.Children.Add(cell);
                Servo_Sliders[i] = slider;
                Servo_Values[i] = value;
            }
        }

        #region Open and close
        /// <summary>
        /// Edits a block with the robot connected: each change moves the robot. A set block's pose
        /// is sent at once; an unset one starts from the live pose, where the robot already is.
        /// </summary>
        public void open(HidStream stream, double[] absPose, bool isSet, double[] proof, int speed, int delay, int musicState, int musicNumber)
        {
            Start(1, stream, absPose, proof, speed, delay, musicState, musicNumber);
            if (isSet)
            {
                Send_Pose(true);
            }
        }

        /// <summary>
        /// Edits a block offline.
        /// </summary>
        public void open(double[] absPose, double[] proof, int speed, int delay, int musicState, int musicNumber)
        {
            Start(1, null, absPose, proof, speed, delay, musicState, musicNumber);
        }

        /// <summary>
        /// Loosens the servos so the robot can be posed by hand; "Record" adds each pose as a block.
        /// </summary>
        public void openFreeMode(HidStream stream, double[] absPose, double[] proof)
        {
            Start(2, stream, absPose, proof, 30, 0, 3, 63504);
            if (Stream_In_Use != null && UsbDataTransfer.Exchange(Stream_In_Use, UsbDataTransfer.CMD_UNLOCK_SERVOS, new byte[0]) == null)
            {
                Hid_Failed(true);
            }
        }

        /// <summary>
        /// Ends whatever is open without raising ExitEvent; free mode locks the servos again.
        /// </summary>
        public void close()
        {
            if (Open_Mode == 2 && Stream_In_Use != null)
            {
                UsbDataTransfer.Send(Stream_In_Use, UsbDataTransfer.CMD_LOCK_SERVOS, new byte[0]);
            }
            End();
        }

        private void Start(int mode, HidStream stream, double[] absPose, double[] proof, int speed, int delay, int musicState, int musicNumber)
        {
            close();
            Open_Mode = mode;
            Stream_In_Use = stream;
            Array.Copy(proof, Proof, 24);
            Is_Loading = true;
            for (int i = 0; i < 24; i++)
            {
                Servo_Sliders[i].Value = Math.Round(absPose[i]);
            }
            Is_Loading = false;
            SpeedBox.Text = speed.ToString();
            DelayBox.Text = delay.ToString();
            MusicStateBox.Text = musicState.ToString();
            MusicNumberBox.Text = musicNumber.ToString();

            bool free = mode == 2;
            TitleText.Text = free ? "Free mode: pose the robot by hand, then Record" : "Editing action";
            ServoGrid.IsEnabled = !free;
            OKButton.Visibility = free ? Visibility.Collapsed : Visibility.Visible;
            CancelButton.Visibility = free ? Visibility.Collapsed : Visibility.Visible;
            RecordButton.Visibility = free ? Visibility.Visible : Visibility.Collapsed;
            ExitButton.Visibility = free ? Visibility.Visible : Visibility.Collapsed;
        }

        private void End()
        {
            Open_Mode = 0;
            Stream_In_Use = null;
            Session++;
        }
        #endregion

        #region Buttons
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ExitEventArgs args = new ExitEventArgs();
            if (Open_Mode != 1 || !Read_Settings(args))
            {
                return;
            }
            End();
            Raise(1, args);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Open_Mode != 1)
            {
                return;
            }
            End();
            Raise(2, new ExitEventArgs());
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            ExitEventArgs args = new ExitEventArgs();
            if (Open_Mode != 2 || !Read_Settings(args))
            {
                return;
            }
            if (Stream_In_Use != null)
            {
                // The reply holds one F1 frame: cmd and 24 servo bytes
                List<byte[]> frames = UsbDataTransfer.Exchange(Stream_In_Use, UsbDataTransfer.CMD_READ_SERVOS, new byte[0]);
                byte[] pose = null;
                if (frames != null)
                {
                    foreach (byte[] frame in frames)
                    {
                        if (frame[0] == UsbDataTransfer.CMD_READ_SERVOS && frame.Length >= 25)
                        {
                            pose = frame;
                        }
                    }
                }
                if (pose == null)
                {
                    Hid_Failed(false);
                    return;
                }
                Is_Loading = true;
                for (int i = 0; i < 24; i++)
                {
                    Servo_Sliders[i].Value = pose[i + 1];
                }
                Is_Loading = false;
            }
            Raise(3, args);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (Open_Mode != 2)
            {
                return;
            }
            if (Stream_In_Use != null && !UsbDataTransfer.Send(Stream_In_Use, UsbDataTransfer.CMD_LOCK_SERVOS, new byte[0]))
            {
                Hid_Failed(false);
                return;
            }
            End();
            Raise(2, new ExitEventArgs());
        }
        #endregion

        #region Servos and robot
        private void Servo_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Servo_Values[(int)((Slider)sender).Tag].Text = e.NewValue.ToString("0");
            if (!Is_Loading && Open_Mode == 1)
            {
                Send_Pose(false);
            }
        }

        /// <summary>
        /// Moves the robot to the shown pose (F0, 24 absolute bytes) while a stream is held.
        /// </summary>
        private void Send_Pose(bool later)
        {
            if (Stream_In_Use == null)
            {
                return;
            }
            byte[] pose = new byte[24];
            for (int i = 0; i < 24; i++)
            {
                pose[i] = (byte)Servo_Sliders[i].Value;
            }
            if (UsbDataTransfer.Exchange(Stream_In_Use, UsbDataTransfer.CMD_WRITE_POSE, pose) == null)
            {
                Hid_Failed(later);
            }
        }

        /// <summary>
        /// Drops the stream and raises Type 4; "later" waits until the opener's code has run (it shows
        /// the cover after open returns), and is dropped if the editor was closed or reopened since.
        /// </summary>
        private void Hid_Failed(bool later)
        {
            if (!later)
            {
                End();
                Raise(4, new ExitEventArgs());
                return;
            }
            Stream_In_Use = null;
            Dispatcher.BeginInvoke(new Action<int>(Late_Failure), Session);
        }

        private void Late_Failure(int session)
        {
            if (session == Session && Open_Mode != 0)
            {
                End();
                Raise(4, new ExitEventArgs());
            }
        }
        #endregion

        #region Values
        /// <summary>
        /// Fills Type and Positions (shown pose - proof) and raises ExitEvent.
        /// </summary>
        private void Raise(int type, ExitEventArgs args)
        {
            args.Type = type;
            args.Positions = new double[24];
            for (int i = 0; i < 24; i++)
            {
                args.Positions[i] = Servo_Sliders[i].Value - Proof[i];
            }
            if (ExitEvent != null)
            {
                ExitEvent(this, args);
            }
        }

        /// <summary>
        /// Speed 1-199 (200 and up marks an Instruct block), delay and music number two bytes, music
        /// state one byte. False, with the bad box focused, when one is not such a whole number.
        /// </summary>
        private bool Read_Settings(ExitEventArgs args)
        {
            return Read_Box(SpeedBox, 1, 199, out args.Speed)
                && Read_Box(DelayBox, 0, 65535, out args.Delay)
                && Read_Box(MusicStateBox, 0, 255, out args.MusicState)
                && Read_Box(MusicNumberBox, 0, 65535, out args.MusicNumber);
        }

        private static bool Read_Box(TextBox box, int min, int max, out int value)
        {
            if (int.TryParse(box.Text.Trim(), out value) && value >= min && value <= max)
            {
                return true;
            }
            box.Focus();
            box.SelectAll();
            return false;
        }
        #endregion
    }
}
