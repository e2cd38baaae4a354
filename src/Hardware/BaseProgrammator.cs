/*
 * Abstract base for a numbered programmer device. It keeps the number given at construction and
 * four optional listeners. Its protected notify helpers pass supply switches, USB state, errors
 * and progress to whichever listener is set, and do nothing when that listener is null. Subclasses
 * supply detection, connection state, supply control, the parameter register, and reading and
 * writing.
 */
using Fenbevel.Interfaces;

namespace Fenbevel.Hardware
{
    public abstract class BaseProgrammator : IProgrammator, IDetectable
    {
        public IUccListener UccListener { get; set; }
        public IUsbStateListener UsbStateListener { get; set; }
        public IProgErrListener ProgErrListener { get; set; }
        public IProgressListener ProgressListener { get; set; }

        public byte Number { get; private set; }
        public BaseProgrammator(byte number)
        {
            Number = number;
        }

        protected void notifyUprog(Ucc uprog)
        {
            if (UccListener != null)
                UccListener.onUccSwitch(uprog);
        }

        /// <summary>
        /// Sends Number along with the state, so one listener shared by several devices can tell
        /// which device changed.
        /// </summary>
        protected void notifyUsb(UsbState state)
        {
            if (UsbStateListener != null)
                UsbStateListener.onUsbState(state, Number);
        }

        protected void notifyProgErr(ProgErrors err)
        {
            if (ProgErrListener != null)
                ProgErrListener.onError(err);
        }

        protected void notifyProgress(float progress)
        {
            if (ProgressListener != null)
                ProgressListener.onProgress(progress);
        }

        public abstract bool IsConnected { get; }

        public abstract void Detect();
        public abstract byte GetNumber();

        public abstract void Close();
        public abstract bool EnUcc(Ucc ucc);
        public abstract bool DisUcc();
        public abstract bool SetParamReg(byte val);
        public abstract bool Write(byte[] data, byte hiaddr, bool notify, RunFlag flag);
        public abstract bool Read(ref byte[] data, byte startaddr, bool notify, RunFlag flag);

    }
}
