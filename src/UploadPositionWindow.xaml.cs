/*
 * Reads the chart stored on the robot and turns it into editor records and a name map. F5 must
 * answer with a first frame of cmd plus 24 pose bytes before FB is sent. FB's frames are then
 * split into FA names and F7 records, and any other frame aborts the read. Each record's pose is
 * rebased on the default table, and NameDict gets one entry per record number. Is_Successed is set
 * only when the whole read succeeds; otherwise the window stays open with the reason in
 * StatusText.
 */
using System.Collections.Generic;
using System.Windows;
using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// Reads the chart stored on the robot: F5 for the default table (the proof), then FB for the
    /// F7 records and FA names. Pos of each record is its pose less the proof.
    /// </summary>
    public partial class UploadPositionWindow : Window
    {
        public bool Is_Successed;
        public SortedDictionary<int, string> NameDict;
        public FlowChartContent.PosData[] Up_Load_Datas;

        private HidStream Robot_Stream;
        private SortedDictionary<int, string> Given_Names;

        public UploadPositionWindow(HidStream stream, SortedDictionary<int, string> names)
        {
            InitializeComponent();
            Robot_Stream = stream;
            Given_Names = names;
        }

        private void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            if (Upload())
            {
                Is_Successed = true;
                Close();
            }
        }

        /// <summary>
        /// Fills Up_Load_Datas and NameDict; false, with the reason shown, when anything is missing.
        /// </summary>
        private bool Upload()
        {
            List<byte[]> tables = UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_READ_TABLES, new byte[0]);
            List<byte[]> frames = null;
            // A short or missing F5 reply skips FB and leaves frames null, so it shows the same
            // message as a silent robot.
            if (tables != null && tables.Count > 0 && tables[0].Length >= 25)
            {
                frames = UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_READ_CHART, new byte[0]);
            }
            if (frames == null)
            {
                StatusText.Text = "Upload failed: the robot did not answer.";
                return false;
            }
            List<FlowChartContent.PosData> datas = new List<FlowChartContent.PosData>();
            SortedDictionary<int, string> robotNames = new SortedDictionary<int, string>();
            foreach (byte[] frame in frames)
            {
                int number;
                // A frame is tried as a name first; DecodeName gives null for anything but FA, and
                // DecodeRecord then takes only a 36-byte F7 frame.
                string name = UsbDataTransfer.DecodeName(frame, out number);
                int[] values = UsbDataTransfer.DecodeRecord(frame);
                if (name != null)
                {
                    // A later FA frame with the same number replaces the earlier name.
                    robotNames[number] = name;
                }
                else if (values != null)
                {
                    FlowChartContent.PosData data = new FlowChartContent.PosData();
                    data.number = values[0];
                    data.Speed = values[1];
                    data.Delay = values[2];
                    // Flags byte: bit 0 marks loop start and bit 1 loop end, so 3 sets both.
                    data.Is_Loop_Start = (values[3] & 1) != 0;
                    data.Is_Loop_End = (values[3] & 2) != 0;
                    data.Loop_Time = values[4];
                    data.Music_State = values[5];
                    data.Music_Number = values[6];
                    data.Pos = new int[24];
                    // Example: record byte 140 over default byte 128 gives Pos 12; 100 over 128
                    // gives -28, so Pos can be negative.
                    for (int k = 0; k < 24; k++)
                    {
                        // tables[0] is F5's first frame: cmd, then the 24 default pose bytes.
                        data.Pos[k] = values[7 + k] - tables[0][1 + k];
                    }
                    datas.Add(data);
                }
                else
                {
                    StatusText.Text = "Upload failed: a record arrived damaged.";
                    return false;
                }
            }
            // An empty chart counts as a failure, so Is_Successed stays false.
            if (datas.Count == 0)
            {
                StatusText.Text = "The robot holds no chart.";
                return false;
            }
            #region A name for every number
            NameDict = new SortedDictionary<int, string>();
            foreach (FlowChartContent.PosData data in datas)
            {
                string name;
                // Order of choice: the robot's FA name, then the given name, then the number
                // itself, e.g. record 5 with neither becomes "5"; names whose numbers have no
                // record are dropped.
                if (!robotNames.TryGetValue(data.number, out name) && !Given_Names.TryGetValue(data.number, out name))
                {
                    name = data.number.ToString();
                }
                NameDict[data.number] = name;
            }
            #endregion
            Up_Load_Datas = datas.ToArray();
            return true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
