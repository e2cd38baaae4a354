/*
 * Holds one mask byte and its address, with a get and a set method for each; the parameterless
 * constructor starts both at zero. HexAdaptor creates one per data byte.
 */
namespace Ralrono
{
    public class MaskByte
    {
        private uint _mAddr;
        private byte _mValue;

        public MaskByte(uint addr, byte val)
        {
            _mAddr = addr;
            _mValue = val;
        }

        public MaskByte() : this(0, 0)
        { }

        public void SetAddr(uint addr)
        {
            _mAddr = addr;
        }

        public uint GetAddr()
        {
            return _mAddr;
        }

        public void SetValue(byte value)
        {
            _mValue = value;
        }

        public byte GetValue()
        {
            return _mValue;
        }
    }
}
