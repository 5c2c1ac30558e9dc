/*
 * Previews the chart records and, on request, sends them to the robot over the HID stream. The
 * constructor fills RecordList with one heading for each distinct number, in the order the numbers
 * first appear, and one line per record. It also collects the page names for those numbers. The
 * download sends the begin command with the record count, then each record, then each non-null
 * name, and stops at the first exchange that returns null; after a full run the button is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// Writes the connected chains and their page names to the robot: F4 with the record count,
    /// one F7 per record, one FA per name, each answered "OK".
    /// </summary>
    public partial class DownloadWindow : Window
    {
        private HidStream Robot_Stream;
        private double[] Proof;
        private FlowChartContent.PosData[] Datas;
        /// <summary>
        /// Keyed by record number, so names go out in ascending number order; a number without a
        /// name is stored with a null value and skipped when sending.
        /// </summary>
        private SortedDictionary<int, string> Names = new SortedDictionary<int, string>();

        public DownloadWindow(HidStream stream, double[] proof, FlowChartContent.PosData[] datas, SortedDictionary<int, string> names, DateTime firmwareDate)
        {
            InitializeComponent();
            Robot_Stream = stream;
            Proof = proof;
            Datas = datas;
            FirmwareText.Text = "Firmware date: " + firmwareDate.ToString("yyyy-MM-dd");
            #region What will be sent
            foreach (FlowChartContent.PosData data in datas)
            {
                if (!Names.ContainsKey(data.number))
                {
                    string name;
                    // TryGetValue leaves name null when the page has no name.
                    names.TryGetValue(data.number, out name);
                    Names.Add(data.number, name);
                    RecordList.Items.Add("Number " + data.number + (name == null ? "" : " (" + name + ")"));
                }
                string line = "    speed " + data.Speed + "   delay " + data.Delay;
                if (data.Is_Loop_Start)
                {
                    line += "   loop start x" + data.Loop_Time;
                }
                if (data.Is_Loop_End)
                {
                    line += "   loop end";
                }
                RecordList.Items.Add(line);
            }
            if (datas.Length == 0)
            {
                StatusText.Text = "Nothing to send: no page has a connected chain.";
                DownloadButton.IsEnabled = false;
            }
            else
            {
                StatusText.Text = datas.Length + " records of " + Names.Count + " numbers will be sent.";
            }
            #endregion
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // The record count goes as two bytes, high then low, so only its lower 16 bits are
            // sent; 300 records give 0x01, 0x2C.
            if (UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_CHART_BEGIN, new byte[] { (byte)(Datas.Length >> 8), (byte)Datas.Length }) == null)
            {
                StatusText.Text = "Download failed: the robot did not accept the chart.";
                return;
            }
            for (int i = 0; i < Datas.Length; i++)
            {
                FlowChartContent.PosData data = Datas[i];
                int[] values = new int[31];
                values[0] = data.number;
                values[1] = data.Speed;
                values[2] = data.Delay;
                // Bit 0 marks a loop start and bit 1 a loop end; a record that is both gives 3.
                values[3] = (data.Is_Loop_Start ? 1 : 0) | (data.Is_Loop_End ? 2 : 0);
                values[4] = data.Loop_Time;
                values[5] = data.Music_State;
                values[6] = data.Music_Number;
                for (int k = 0; k < 24; k++)
                {
                    // Each of the 24 values is the stored pose plus the matching proof offset,
                    // truncated toward zero by the cast, so Proof must hold at least 24 values;
                    // 12.7 + 3.5 gives 16.
                    values[7 + k] = (int)(data.Pos[k] + Proof[k]);
                }
                if (UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_CHART_RECORD, UsbDataTransfer.EncodeRecord(values)) == null)
                {
                    // The failure message counts records from 1.
                    StatusText.Text = "Download failed at record " + (i + 1) + " of " + Datas.Length + ".";
                    return;
                }
            }
            foreach (KeyValuePair<int, string> name in Names)
            {
                if (name.Value != null && UsbDataTransfer.Exchange(Robot_Stream, UsbDataTransfer.CMD_CHART_NAME, UsbDataTransfer.EncodeName(name.Key, name.Value)) == null)
                {
                    StatusText.Text = "Download failed at the name of number " + name.Key + ".";
                    return;
                }
            }
            StatusText.Text = "Download succeeded: " + Datas.Length + " records sent.";
            DownloadButton.IsEnabled = false;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
