/*
 * Contract for a programmer device: number, connection, supply switching, parameter register and
 * block read and write.
 */
namespace Fenbevel.Hardware {
    public interface IProgrammator {
        byte GetNumber();

        void Close();
        bool IsConnected { get; }
        bool EnUcc(Ucc ucc);
        bool DisUcc();
        bool SetParamReg(byte val);
        bool Write(byte[] data, byte hiaddr, bool notify, RunFlag flag);
        bool Read(ref byte[] data, byte startaddr, bool notify, RunFlag flag);
    }
}
