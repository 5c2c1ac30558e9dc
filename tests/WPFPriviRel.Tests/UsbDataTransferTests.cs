/*
 * Checks the HID framing of UsbDataTransfer against a fake stream: checksums, built output frames,
 * reply parsing up to "OK", failures from bad sums and timed-out reads, and round trips of F7
 * records and FA names. The fake stream serves queued 64-byte reports in order and records each
 * write, so a test queues the robot's reply before calling Exchange or ReadReply and then inspects
 * both. Round-trip tests feed BuildFrame's output, report ID included, back in as an input report,
 * which ReadReply parses because it scans for FF FF anywhere in the report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using WPFPriviRel;

namespace WPFPriviRel.Tests
{
    public class UsbDataTransferTests
    {
        /// <summary>
        /// As a static constructor this runs once, before the first test of the class reaches
        /// EncodeName or DecodeName.
        /// </summary>
        static UsbDataTransferTests()
        {
            // GB2312 needs the code-page provider outside .NET Framework.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Hands out queued 64-byte reports (throws like a timed-out read when none is left) and
        /// records what is written.
        /// </summary>
        private class FakeHidStream : Stream
        {
            public Queue<byte[]> Reports = new Queue<byte[]>();
            public List<byte[]> Writes = new List<byte[]>();

            /// <summary>
            /// Pads the given bytes with zeros to 64; ReadReply passes over the zeros since they
            /// are neither FF FF nor 4F 4B.
            /// </summary>
            public void Queue(params byte[] bytes)
            {
                byte[] report = new byte[64];
                bytes.CopyTo(report, 0);
                Reports.Enqueue(report);
            }

            /// <summary>
            /// Always hands over a whole 64-byte report, the size ReadReply asks for; the thrown
            /// TimeoutException is caught there and turned into null.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (Reports.Count == 0)
                {
                    throw new TimeoutException();
                }
                Array.Copy(Reports.Dequeue(), 0, buffer, offset, 64);
                return 64;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Copied so later changes to the caller's buffer cannot alter what the test
                // checks.
                byte[] written = new byte[count];
                Array.Copy(buffer, offset, written, 0, count);
                Writes.Add(written);
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }

        [Fact]
        public void CheckSumAcceptsMatchingSumAndRefusesOther()
        {
            // len 0x02 + cmd 0xF5 = 0xF7, the read-tables request
            Assert.True(UsbDataTransfer.checkSum(new byte[] { 0x02, 0xF5 }, 0xF7));
            Assert.False(UsbDataTransfer.checkSum(new byte[] { 0x02, 0xF5 }, 0xF8));
            // the sum wraps at 256: 0x80 + 0x90 = 0x110
            Assert.True(UsbDataTransfer.checkSum(new byte[] { 0x80, 0x90 }, 0x10));
        }

        [Fact]
        public void BuildFrameGivesReportIdHeaderLengthAndWrappedSum()
        {
            // Report ID 00 leads, and len 02 counts itself and the command when the payload is
            // empty.
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0x02, 0xF5, 0xF7 }, UsbDataTransfer.BuildFrame(0xF5, new byte[0]));
            // 0x04 + 0xF3 + 0x01 + 0x10 = 0x108
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0x04, 0xF3, 0x01, 0x10, 0x08 }, UsbDataTransfer.BuildFrame(0xF3, new byte[] { 0x01, 0x10 }));
        }

        [Fact]
        public void ExchangeWritesTheFrameAndGivesTheReplyFramesBeforeOk()
        {
            FakeHidStream stream = new FakeHidStream();
            // Sum check: 03 + F5 + 07 = FF, the trailing byte; the parsed frame keeps only F5 07.
            // This report has no "OK", so reading goes on to the next one.
            stream.Queue(0x00, 0xFF, 0xFF, 0x03, 0xF5, 0x07, 0xFF);
            // 03 + F5 + 08 = 0x100, so the sum byte is 00; the "OK" after it in the same report
            // ends the reply.
            stream.Queue(0x00, 0xFF, 0xFF, 0x03, 0xF5, 0x08, 0x00, 0x4F, 0x4B);
            List<byte[]> frames = UsbDataTransfer.Exchange(stream, 0xF5, new byte[0]);
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0x02, 0xF5, 0xF7 }, stream.Writes[0]);
            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 0xF5, 0x07 }, frames[0]);
            Assert.Equal(new byte[] { 0xF5, 0x08 }, frames[1]);

            // a bare "OK" is an empty reply, not a failure
            stream.Queue(0x4F, 0x4B);
            Assert.Empty(UsbDataTransfer.Exchange(stream, 0xFC, new byte[0]));
        }

        [Fact]
        public void ReplyIsNullOnBadSumOrFailedRead()
        {
            FakeHidStream stream = new FakeHidStream();
            // FE where the sum is FF: ReadReply fails at once and never reaches the queued "OK".
            stream.Queue(0x00, 0xFF, 0xFF, 0x03, 0xF5, 0x07, 0xFE);
            stream.Queue(0x4F, 0x4B);
            Assert.Null(UsbDataTransfer.ReadReply(stream));

            // a frame, then no more reports: the read times out before "OK"
            stream = new FakeHidStream();
            stream.Queue(0x00, 0xFF, 0xFF, 0x03, 0xF5, 0x07, 0xFF);
            Assert.Null(UsbDataTransfer.Exchange(stream, 0xF5, new byte[0]));
        }

        [Fact]
        public void RecordSurvivesTheLinkWithTwoByteValues()
        {
            int[] values = new int[31];
            // 300 is 0x012C and 65535 the largest two-byte value; widths 1, 2, 2, 1, 2, 1, 2 give
            // 11 bytes, and the 24 pose bytes make 35.
            int[] head = { 7, 300, 1000, 3, 258, 1, 65535 };
            head.CopyTo(values, 0);
            for (int k = 0; k < 24; k++)
            {
                values[7 + k] = 255 - k;
            }
            byte[] payload = UsbDataTransfer.EncodeRecord(values);
            Assert.Equal(35, payload.Length);
            // number, then speed 300 high byte first
            Assert.Equal(new byte[] { 7, 0x01, 0x2C }, new[] { payload[0], payload[1], payload[2] });

            // the output frame (report ID and all) read back as an input report
            FakeHidStream stream = new FakeHidStream();
            // The frame is 41 bytes: report ID, FF FF, len 37, F7, 35 payload bytes and sum; the
            // parsed body is the 36 bytes DecodeRecord requires.
            stream.Queue(UsbDataTransfer.BuildFrame(UsbDataTransfer.CMD_CHART_RECORD, payload));
            stream.Queue(0x4F, 0x4B);
            List<byte[]> frames = UsbDataTransfer.ReadReply(stream);
            Assert.Equal(values, UsbDataTransfer.DecodeRecord(frames[0]));

            // a short or foreign frame is no record
            Assert.Null(UsbDataTransfer.DecodeRecord(new byte[] { UsbDataTransfer.CMD_CHART_RECORD, 1, 2 }));
            // Same length with a foreign command, so only the command byte makes it fail.
            frames[0][0] = UsbDataTransfer.CMD_CHART_NAME;
            Assert.Null(UsbDataTransfer.DecodeRecord(frames[0]));
        }

        [Fact]
        public void NameTravelsAsGb2312AndFitsOneReport()
        {
            // 25 characters, the longest page name
            string name = "走路动作一二三四五六七八九十甲乙丙丁戊己庚辛壬癸子";
            byte[] payload = UsbDataTransfer.EncodeName(12, name);
            // Each of the 25 characters takes two GB2312 bytes, plus the number byte: 51. With
            // report ID the frame is 57 bytes, within one 64-byte report.
            Assert.Equal(51, payload.Length);
            Assert.Equal(new byte[] { 12, 0xD7, 0xDF }, new[] { payload[0], payload[1], payload[2] });

            FakeHidStream stream = new FakeHidStream();
            stream.Queue(UsbDataTransfer.BuildFrame(UsbDataTransfer.CMD_CHART_NAME, payload));
            stream.Queue(0x4F, 0x4B);
            List<byte[]> frames = UsbDataTransfer.ReadReply(stream);
            int number;
            Assert.Equal(name, UsbDataTransfer.DecodeName(frames[0], out number));
            Assert.Equal(12, number);
            Assert.Null(UsbDataTransfer.DecodeName(new byte[] { UsbDataTransfer.CMD_CHART_RECORD, 12 }, out number));
        }
    }
}
