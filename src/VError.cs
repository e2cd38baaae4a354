/*
 * Describes one byte that differs between an expected and an actual image: its address, both
 * values, how many bits flipped, and whether the actual value has a bit set that the expected one
 * lacks. Instances come only from Get, which returns null for equal bytes.
 */
using System;

namespace Fenbevel
{
    public class VError
    {
        public UInt32 eAddress { get; private set; }
        public byte expVal { get; private set; }
        public byte actVal { get; private set; }
        public byte xored { get; private set; }
        public bool isOverwritten { get; private set; }
        public int bitErrors { get; private set; }

        VError(UInt32 address, byte expval, byte actval)
        {
            this.eAddress = address;
            this.expVal = expval;
            this.actVal = actval;
            byte xored = (byte)(actval ^ expval);
            // Example: expected 0x0F and actual 0x1E give XOR 0x11; 0x1E & 0x11 = 0x10, so the
            // byte counts as overwritten, with two bit errors.
            this.isOverwritten = (actval & xored) != 0;
            this.bitErrors = getBitErrs(xored);
        }

        static int getBitErrs(byte xored)
        {
            int ret = 0;
            for (int i = 0; i < 8; i++)
            {
                int bit = ((xored & (1 << i)) > 0) ? 1 : 0;
                ret += bit;
            }
            return ret;
        }


        public static VError Get(UInt32 address, byte expval, byte actval)
        {
            if (expval != actval)
            {
                return new VError(address, expval, actval);
            }
            return null;
        }
    }
}
