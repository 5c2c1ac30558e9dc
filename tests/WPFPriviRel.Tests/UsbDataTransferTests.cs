using Xunit;
using WPFPriviRel;

namespace WPFPriviRel.Tests
{
    public class UsbDataTransferTests
    {
        [Fact]
        public void CheckSumAcceptsMatchingSumAndRefusesOther()
        {
            // len 0x02 + cmd 0xF5 = 0xF7, the read-tables request
            Assert.True(UsbDataTransfer.checkSum(new byte[] { 0x02, 0xF5 }, 0xF7));
            Assert.False(UsbDataTransfer.checkSum(new byte[] { 0x02, 0xF5 }, 0xF8));
            // the sum wraps at 256: 0x80 + 0x90 = 0x110
            Assert.True(UsbDataTransfer.checkSum(new byte[] { 0x80, 0x90 }, 0x10));
        }
    }
}
