using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WPFPriviRel
{
    /// <summary>
    /// USB HID 通讯. Every command leaves as the output report {0x00, 0xFF, 0xFF, len, cmd, payload..., chk}:
    /// len counts itself, cmd and the payload, and chk = (len + cmd + payload) &amp; 0xFF, so the
    /// plain read of the tables is 00 FF FF 02 F5 F7. Replies come as 64-byte input reports that
    /// hold frames FF FF len cmd payload chk built the same way; a report holding "OK" (4F 4B)
    /// ends a reply.
    /// Commands:
    ///   F5 read the stored default, jeep and walk tables (three frames of 24 pose bytes)
    ///   F6 lock the servos
    ///   F8 read the firmware date (GB2312 text "xxYYYY-MM-DD")
    ///   F9 switch the robot to USB mode
    ///   F0 move to a pose now: 24 servo bytes
    ///   F1 read the servos: the reply holds one F1 frame of 24 servo bytes
    ///   F2 loosen the servos, so the robot can be posed by hand (F6 locks them again)
    ///   F3 write a default table: table number (0 default, 1 jeep, 2 walk) and 24 pose bytes
    ///   F4 begin writing a chart: the record count, high byte first
    ///   F7 one chart record: number, speed (2), delay (2), loop flags (bit 0 start, bit 1 end),
    ///      loop time (2), music state, music number (2), 24 pose bytes; two-byte values high first
    ///   FA one page name: number and GB2312 text
    ///   FB read the stored chart: the reply holds its F7 record frames, then its FA name frames
    ///   FC clear the stored chart
    /// EncodeRecord/DecodeRecord and EncodeName/DecodeName turn F7 and FA payloads into plain
    /// values and back.
    /// </summary>
    public static class UsbDataTransfer
    {
        public const byte CMD_WRITE_POSE = 0xF0;
        public const byte CMD_READ_SERVOS = 0xF1;
        public const byte CMD_UNLOCK_SERVOS = 0xF2;
        public const byte CMD_WRITE_DEFAULT = 0xF3;
        public const byte CMD_CHART_BEGIN = 0xF4;
        public const byte CMD_READ_TABLES = 0xF5;
        public const byte CMD_LOCK_SERVOS = 0xF6;
        public const byte CMD_CHART_RECORD = 0xF7;
        public const byte CMD_CHART_NAME = 0xFA;
        public const byte CMD_READ_CHART = 0xFB;
        public const byte CMD_CLEAR_CHART = 0xFC;

        /// <summary>
        /// True when the bytes add up to sum, modulo 256.
        /// </summary>
        public static bool checkSum(byte[] data, byte sum)
        {
            int total = 0;
            foreach (byte b in data)
            {
                total += b;
            }
            return (total & 0xFF) == sum;
        }

        /// <summary>
        /// The output report of one command: report ID 0, FF FF, len, cmd, payload, chk.
        /// </summary>
        public static byte[] BuildFrame(byte cmd, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 6];
            frame[1] = 0xFF;
            frame[2] = 0xFF;
            frame[3] = (byte)(payload.Length + 2);
            frame[4] = cmd;
            Array.Copy(payload, 0, frame, 5, payload.Length);
            int sum = 0;
            for (int i = 3; i < frame.Length - 1; i++)
            {
                sum += frame[i];
            }
            frame[frame.Length - 1] = (byte)(sum & 0xFF);
            return frame;
        }

        #region Chart records and names
        // Byte widths of the record values before the 24 pose bytes.
        private static readonly int[] Record_Widths = { 1, 2, 2, 1, 2, 1, 2 };

        /// <summary>
        /// The F7 payload of one record. values: number, speed, delay, loop flags, loop time,
        /// music state, music number, then the 24 pose bytes.
        /// </summary>
        public static byte[] EncodeRecord(int[] values)
        {
            List<byte> payload = new List<byte>();
            for (int i = 0; i < values.Length; i++)
            {
                if (i < Record_Widths.Length && Record_Widths[i] == 2)
                {
                    payload.Add((byte)(values[i] >> 8));
                }
                payload.Add((byte)values[i]);
            }
            return payload.ToArray();
        }

        /// <summary>
        /// The 31 values of an F7 reply frame (cmd then payload) in EncodeRecord's order; null when
        /// the frame is not a whole record.
        /// </summary>
        public static int[] DecodeRecord(byte[] frame)
        {
            if (frame.Length != 36 || frame[0] != CMD_CHART_RECORD)
            {
                return null;
            }
            int[] values = new int[31];
            int at = 1;
            for (int i = 0; i < values.Length; i++)
            {
                if (i < Record_Widths.Length && Record_Widths[i] == 2)
                {
                    values[i] = frame[at] << 8;
                    at++;
                }
                values[i] += frame[at];
                at++;
            }
            return values;
        }

        /// <summary>
        /// The FA payload of one page name: the number, then the name as GB2312.
        /// </summary>
        public static byte[] EncodeName(int number, string name)
        {
            byte[] text = Encoding.GetEncoding("gb2312").GetBytes(name);
            byte[] payload = new byte[text.Length + 1];
            payload[0] = (byte)number;
            text.CopyTo(payload, 1);
            return payload;
        }

        /// <summary>
        /// The name held by an FA reply frame (cmd then payload), its number in number; null when
        /// the frame is no name.
        /// </summary>
        public static string DecodeName(byte[] frame, out int number)
        {
            number = 0;
            if (frame.Length < 2 || frame[0] != CMD_CHART_NAME)
            {
                return null;
            }
            number = frame[1];
            return Encoding.GetEncoding("gb2312").GetString(frame, 2, frame.Length - 2);
        }
        #endregion

        /// <summary>
        /// Sends one command and reads its reply; see ReadReply. Null when the write fails.
        /// </summary>
        public static List<byte[]> Exchange(Stream stream, byte cmd, byte[] payload)
        {
            if (!Send(stream, cmd, payload))
            {
                return null;
            }
            return ReadReply(stream);
        }

        /// <summary>
        /// Sends one command and reads nothing back. False when the write fails.
        /// </summary>
        public static bool Send(Stream stream, byte cmd, byte[] payload)
        {
            byte[] frame = BuildFrame(cmd, payload);
            try
            {
                stream.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads 64-byte reports until one says "OK" and gives the frames found before it, each as
        /// cmd followed by its payload. Null when a read fails or times out, a frame's sum is wrong,
        /// or a report holds neither a frame nor "OK".
        /// </summary>
        public static List<byte[]> ReadReply(Stream stream)
        {
            List<byte[]> frames = new List<byte[]>();
            while (true)
            {
                byte[] report = new byte[64];
                try
                {
                    if (stream.Read(report, 0, 64) <= 0)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                bool found = false;
                for (int j = 1; j < 64; j++)
                {
                    if (report[j - 1] == 0xFF && report[j] == 0xFF && j + 2 < 64)
                    {
                        int len = report[j + 1];
                        if (len < 2 || j + 1 + len >= 64)
                        {
                            return null;
                        }
                        byte[] data = new byte[len];
                        Array.Copy(report, j + 1, data, 0, len);
                        if (!checkSum(data, report[j + 1 + len]))
                        {
                            return null;
                        }
                        byte[] body = new byte[len - 1];
                        Array.Copy(data, 1, body, 0, len - 1);
                        frames.Add(body);
                        found = true;
                        j += len + 2;
                    }
                    else if (report[j - 1] == 0x4F && report[j] == 0x4B)
                    {
                        return frames;
                    }
                }
                if (!found)
                {
                    return null;
                }
            }
        }
    }
}
