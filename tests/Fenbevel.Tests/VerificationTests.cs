/*
 * Checks how Verification.getList compares an expected array with the actual one.
 */
using Xunit;

namespace Fenbevel.Tests
{
    public class VerificationTests
    {
        [Fact]
        public void MismatchesAreListedWithTheirBitCountsAndAStrayOneIsAnOverwrite()
        {
            byte[] xored;
            int bits = 0;
            // Trace: 0x55 ^ 0x50 = 0x05 has 2 bits and 0xFF ^ 0x0E = 0xF1 has 5, giving bits 7 and
            // entries for indexes 1 and 2.
            var errors = Verification.getList(new byte[] { 0x0F, 0x55, 0xFF }, new byte[] { 0x0F, 0x50, 0x0E }, out xored, ref bits);

            Assert.Equal(2, errors.Count);
            Assert.Equal(1u, errors[0].eAddress);
            Assert.Equal(0x55, errors[0].expVal);
            Assert.Equal(0x50, errors[0].actVal);
            Assert.Equal(new byte[] { 0x00, 0x05, 0xF1 }, xored);
            Assert.Equal(2 + 5, bits);

            // Actual 0x1F has bit 4 set where expected 0x0F has a zero, and this overload throws
            // OverwriteException.
            Assert.Throws<OverwriteException>(() => Verification.getList(new byte[] { 0x0F }, new byte[] { 0x1F }, out xored, ref bits));
            // The overload without xored returns an entry flagged isOverwritten, and bits comes
            // out as 1, the single bit of 0x1F ^ 0x0F.
            var listed = Verification.getList(new byte[] { 0x1F }, new byte[] { 0x0F }, ref bits);
            Assert.True(listed[0].isOverwritten);
            Assert.Equal(1, bits);
        }
    }
}
