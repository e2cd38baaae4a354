/*
 * Drives a USB programmer by swapping fixed-size sectors through a Ralrono.Sector. Each command is
 * built in txBuf and written, and the device answers with a sector read into rxBuf whose status
 * bits are then checked. setCommand has to come first because it clears txBuf and stamps the
 * counter and opcode; parameters and payload are filled afterwards. Faults go to the inherited
 * notifyProgErr and notifyUsb and to the log. Write and Read move data in 256-byte blocks carried
 * from offset 256 of the buffers, checking the RunFlag before each block.
 */
using Fenbevel.Interfaces;
using Fenbevel.Loggers;
using System;

namespace Fenbevel.Hardware {
    public abstract class usb_programmator : BaseProgrammator {
        private enum Commands : byte {
            NO_CMD = 0x00,
            TEST,
            EN_UCC,
            DIS_UCC,
            READ_M,
            READ_A,
            WRITE,
            WRITE_REG
        }
        private enum PInfoBits : byte {
            USB_FAIL = 1
        }
        private enum PReplyBits : byte {
            UCC_ERR = 128,
            CMD_OR_LAST = 32,
            UCC = 1
        }

        public enum Ucc {
            _3_3,
            _5_5
        };

        /// <summary>
        /// Block size, and also the offset of the data payload in both sector buffers.
        /// </summary>
        protected const int OP_LENGTH = 256;

        private string ID;
        private Ralrono.Sector sector;
        private byte[] rxBuf;
        private byte[] txBuf;
        /// <summary>
        /// Copied into each command header by setCommand and advanced after each sent command.
        /// </summary>
        private ushort cmdCounter;
        private byte progTime;

        private Ilog log;

        /// <summary>
        /// Kept in tenths as one byte: setting 5.0 stores 50, while setting 30 stores 255 after the
        /// clamp and reads back as 25.5.
        /// </summary>
        public float ByteProgTime {
            get {
                return (float)(progTime / 10.0);
            }
            set {
                int p = (int)Math.Round(value * 10.0);
                if(p > 0xff) {
                    p = 0xff;
                }
                this.progTime = (byte)p;
            }
        }
        /// <summary>
        /// The sector is named by the id followed by the number, both buffers match its sector
        /// size, and the programming time starts at 5.0, stored as 50.
        /// </summary>
        public usb_programmator(string prog_id, byte number, Ilog log) : base(number) {
            this.ID = prog_id;
            this.log = log;
            this.sector = new Ralrono.Sector(prog_id + Number);
            sector.DeviceDetected += Sector_DeviceDetected;
            this.rxBuf = new byte[sector.GetSectorSize()];
            this.txBuf = new byte[sector.GetSectorSize()];
            this.ByteProgTime = 5.0f;
        }


        private void logdbg(string text) {
            log.logdbg(Number, text);
        }

        /// <summary>
        /// Clears the whole buffer, so parameters must be written after this call. The counter goes
        /// low byte first: 0x1234 becomes 0x34 at 0x20 and 0x12 at 0x21.
        /// </summary>
        private void setCommand(Commands cmd) {
            Array.Clear(this.txBuf, 0, this.txBuf.Length);
            //счетчик
            this.txBuf[0x20] = (byte)(this.cmdCounter & 0x00ff);
            this.txBuf[0x21] = (byte)((this.cmdCounter & 0xff00) >> 8);
            //код операции
            this.txBuf[0x22] = (byte)cmd;
        }

        /// <summary>
        /// Sends the prepared txBuf and waits for the reply; the counter advances only after a
        /// successful write.
        /// </summary>
        private bool sendCommand() {
            if(!writeSector()) {
                return false;
            }
            this.cmdCounter++;
            if(!getDevReply()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes without reading a reply and is used to start Read. The argument is not looked at,
        /// and the counter advances before the write whatever its result.
        /// </summary>
        private bool sendCommand(bool noread) {
            this.cmdCounter++;
            return writeSector();
        }

        /// <summary>
        /// Checks every reply flag in turn, so one bad reply can raise several errors, and a failed
        /// sector read still goes on to checks of the buffer contents. The USB_FAIL bit in byte
        /// 0x23 must be set, and CMD_OR_LAST in byte 0x24 must be clear.
        /// </summary>
        private bool getDevReply() {
            bool retval = true;
            Array.Clear(this.rxBuf, 0, this.rxBuf.Length);
            if(!this.sector.ReadSector(ref this.rxBuf)) {
                this.notifyProgErr(ProgErrors.sector_read_err);
                log.logerr(Number, "Ошибка " + (int)ProgErrors.sector_read_err);
                retval = false;
            }
            if((this.rxBuf[0x23] & (byte)PInfoBits.USB_FAIL) == 0) {
                this.notifyProgErr(ProgErrors.usb_fail);
                log.logerr(Number, "Ошибка " + (int)ProgErrors.usb_fail);
                retval = false;
            }
            byte x = this.rxBuf[0x24];
            if((x & (byte)PReplyBits.CMD_OR_LAST) != 0) {
                this.notifyProgErr(ProgErrors.cmd_or_lasr_err);
                log.logerr(Number, "Ошибка " + (int)ProgErrors.cmd_or_lasr_err);
                retval = false;
            }
            // A set UCC_ERR bit returns at once, before the later check and before the USB error
            // notice.
            if((x & (byte)PReplyBits.UCC_ERR) != 0) {
                this.notifyProgErr(ProgErrors.ucc_err);
                log.logerr(Number, "Ошибка " + (int)ProgErrors.ucc_err);
                return false;
            }
            //если прог. не UCC, значит готов, иначе выполняется команда UCC
            if((x & (byte)PReplyBits.UCC) != 1 && this.rxBuf[0x22] != (byte)Commands.DIS_UCC) {
                this.notifyProgErr(ProgErrors.ucc_err);
                log.logerr(Number, "Ошибка " + (int)ProgErrors.ucc_err);
                retval = false;
            }
            if(!retval) {
                this.notifyUsb(UsbState.error);
            }
            return retval;
        }

        /// <summary>
        /// Works like the plain overload but builds the header for cmd first; used where no
        /// parameters follow.
        /// </summary>
        private bool sendCommand(Commands cmd) {
            this.setCommand(cmd);
            //цикл отправки команды
            if(!writeSector()) {
                return false;
            }
            this.cmdCounter++;
            //опрашиваем ответ
            if(!getDevReply()) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any write failure is reported both as a USB error state and as sector_write_err.
        /// </summary>
        private bool writeSector() {
            bool retval = this.sector.WriteSector(txBuf);
            if(!retval) {
                notifyUsb(UsbState.error);
                this.notifyProgErr(ProgErrors.sector_write_err);
            }
            return retval;
        }

        private void Sector_DeviceDetected(bool detected) {
            logdbg("Detected=" + detected);
            if(detected) {
                notifyUsb(UsbState.connected);
            } else {
                notifyUsb(UsbState.error);
            }
        }

        public override void Close() {
            sector.Close();
        }

        public override bool IsConnected {
            get {
                return this.sector.IsConnected();
            }
        }

        /// <summary>
        /// Listeners hear of the requested supply before the command is sent, and of disabled if it
        /// fails. Byte 0x27 is 0 for 3.3 and 1 for 5.5; disabled matches no case and leaves the
        /// cleared 0.
        /// </summary>
        public override bool EnUcc(Hardware.Ucc ucc) {
            this.logdbg("EnUcc=?");
            this.notifyUprog(ucc);
            this.setCommand(Commands.EN_UCC);
            switch(ucc) {
                case Hardware.Ucc._3_3:
                    this.txBuf[0x27] = 0;
                    break;
                case Hardware.Ucc._5_5:
                    this.txBuf[0x27] = 1;
                    break;
            }
            bool retval = this.sendCommand();
            if(retval) {
                this.logdbg("EnUcc=OK");
            } else {
                this.logdbg("EnUcc=FAIL");
                notifyUprog(Hardware.Ucc.disabled);
            }
            return retval;
        }
        /// <summary>
        /// Listeners are told of disabled only after the device accepts the command.
        /// </summary>
        public override bool DisUcc() {
            bool retval = this.sendCommand(Commands.DIS_UCC);
            if(!retval) {
                this.logdbg("DisUcc=FAIL");
                return retval;
            }
            notifyUprog(Hardware.Ucc.disabled);
            this.logdbg("DisUcc=OK");

            return retval;
        }
        /// <summary>
        /// Only the low six bits reach byte 0x29, so 0xFF is sent as 0x3F.
        /// </summary>
        public override bool SetParamReg(byte val) {
            this.logdbg("SetParamReg=0b" + Convert.ToString(val, 2).PadLeft(8, '0') + "=?");
            this.setCommand(Commands.WRITE_REG);
            this.txBuf[0x29] = (byte)(val & 0x3F);
            this.logdbg("txBuf[0x29]=" + Convert.ToString(this.txBuf[0x29], 2).PadLeft(8, '0') + "  0x" + this.txBuf[0x29].ToString("X2"));
            bool retval = this.sendCommand();
            if(!retval) {
                this.logdbg("SetParamReg=FAIL");
                return retval;
            }
            this.logdbg("SetParamReg=OK");
            return retval;
        }
        /// <summary>
        /// The data length must be a multiple of 256; for example, 2048 bytes gives eight blocks,
        /// and zero bytes sends nothing and returns true. The header and the time byte at 0x28 are
        /// set once and kept for every block.
        /// </summary>
        public override bool Write(byte[] data, byte hiaddr, bool notify, RunFlag flag) {
            this.logdbg("Write " + data.Length + " bytes=?");
            //если длина не кратна OP_LENGTH, то возвращаем false
            if(data.Length % OP_LENGTH != 0) {
                return false;
            }
            //определяем кол-во OP_LENGTH байт в данных
            int n = data.Length / OP_LENGTH;
            //устанавливаем код операции
            this.setCommand(Commands.WRITE);
            this.txBuf[0x28] = progTime;
            this.logdbg("ByteProgTime=" + Convert.ToString(this.txBuf[0x28], 2).PadLeft(8, '0') + "  0x" + txBuf[0x28].ToString("X2") + " " + txBuf[0x28] + " " + ByteProgTime);
            //отправляем данные ячейками по OP_LENGTH байти
            for(int i = 0; i < n; i++) {
                // Checked before each block, so a stop lands between blocks and throws instead of
                // returning false.
                if(!flag.isRunning) {
                    throw new Fenbevel.InterruptException();
                }
                //загружаем параметр - старшие биты адреса 0xFF*?
                this.txBuf[0x25] = (byte)(hiaddr | i);
                this.logdbg("Write i=" + i);
                // Each 256-byte slice overwrites the payload area from offset 256; the header part
                // stays as set above.
                Array.Copy(data, i * OP_LENGTH, this.txBuf, OP_LENGTH, OP_LENGTH);
                //цикл отправки команды
                if(!sendCommand()) {
                    return false;
                }
            }
            this.logdbg("Write=OK");
            return true;
        }
        /// <summary>
        /// data must already be sized to a multiple of 256. A single READ_A command carries the
        /// start address at 0x25, and then each device reply supplies the next block from offset
        /// 256 of rxBuf.
        /// </summary>
        public override bool Read(ref byte[] data, byte startaddr, bool notify, RunFlag flag) {
            this.logdbg("Read " + data.Length + " bytes=?");
            //если длина не кратна OP_LENGTH, то возвращаем false
            if(data.Length % OP_LENGTH != 0) {
                return false;
            }
            //определяем кол-во OP_LENGTH байт в данных
            int n = data.Length / OP_LENGTH;
            //устанавливаем код операции
            this.setCommand(Commands.READ_A);
            //загружаем параметр - старт. адрес
            this.txBuf[0x25] = startaddr;
            //отправляем команду старт чтения
            if(!sendCommand(true)) {
                return false;
            }
            //принимаем данные по OP_LENGTH байт из ответа (последние 256 байт) в массив данных
            for(int i = 0; i < n; i++) {
                // A cleared flag throws between blocks and leaves data partly filled.
                if(!flag.isRunning) {
                    throw new Fenbevel.InterruptException();
                }
                //цикл отправки команды
                if(!getDevReply()) {
                    return false;
                }
                Array.Copy(this.rxBuf, OP_LENGTH, data, i * OP_LENGTH, OP_LENGTH);
            }
            this.logdbg("Read=OK");
            return true;
        }

        public override byte GetNumber() {
            return this.Number;
        }

        public override void Detect() {
            this.logdbg("Detect?");
            this.sector.DetectDeviceHandle();
        }

        /// <summary>
        /// Asks the sector whether a device matching ID is present.
        /// </summary>
        public bool IsAnyDeviceConnected() {
            return this.sector.CheckDeviceIsConnected(ID);
        }
    }
}
