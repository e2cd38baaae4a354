/*
 * Base for chip objects. It keeps a MemSize-byte memory image that onLoad fills, onChecked clears
 * and GetMemory copies out. Its notify helpers first log through the shared Logger instance and
 * then call whichever listener is set, skipping null ones. Subclasses implement Read, Write,
 * Verify and Stop and report through these helpers. The running state lives in the protected flag,
 * which a subclass has to assign before IsRunning is read or set. The file also defines the
 * exceptions for oversized data, missing data and an unchecked channel.
 */
using Fenbevel.Hardware;
using Fenbevel.Interfaces;
using Fenbevel.Loggers;
using System;
using System.Collections.Generic;

namespace Fenbevel.Chip {
    /// <summary>
    /// Thrown by onLoad when the given data is longer than MemSize.
    /// </summary>
    internal class IllegalDataSizeException : Exception {
        public IllegalDataSizeException() : base("Размер файла не соответствует объему памяти микросхемы.") {
        }
    }
    /// <summary>
    /// Each notify helper logs before it calls its listener, so log output appears even when no
    /// listener is attached.
    /// </summary>
    public abstract class BaseIC : IC, ILoader, ICheckListener, IMemoryInterface {


        /// <summary>
        /// Проверка включения
        /// </summary>
        public bool IsChecked { get; private set; }
        /// <summary>
        /// Признак запущенной операции
        /// </summary>
        public bool IsRunning {
            // Reads through flag, so this throws until a subclass assigns flag; anything holding
            // the same RunFlag object sees the change.
            get {
                return flag.isRunning;
            }
            protected set {
                flag.isRunning = value;
            }
        }

        public int wrAttempts { get; set; }
        public byte paramRegRd { get; set; }
        public byte paramRegImdtVer { get; set; }
        public byte paramRegFinlVer { get; set; }
        public byte verNumber { get; set; }
        /// <summary>
        /// Объект-слушатель процесса работы с ИС
        /// </summary>
        public IProgressListener ProgressListener { get; set; }
        /// <summary>
        /// Объект-слушатель действий (начала, прерывания...) процесса работы с ИС
        /// </summary>
        public IActionListener ActionListener { get; set; }
        /// <summary>
        /// объект-слушатель результата чтения ИС
        /// </summary>
        public IReadResultListener ReadResultListener { get; set; }
        /// <summary>
        /// объект-слушатель результата верификации ИС
        /// </summary>
        public IVerificationResultListener VerificationResultListener { get; set; }
        /// <summary>
        /// объект-слушатель результата записи ИС
        /// </summary>
        public IWriteResultListener WriteResultListener { get; set; }
        /// <summary>
        /// Объект-слушатель текстовых сообщений
        /// </summary>
        public IMessageListener MessageListener { get; set; }

        /// <summary>
        /// Returns the capitalised form for the start of a log sentence and the lower-case form
        /// used inside the notifyFail sentence; an action outside the three cases gives an empty
        /// string.
        /// </summary>
        private string getActionName(RunAction action, bool capital) {
            string retval = "";
            switch(action) {
                case RunAction.read:
                    retval = capital ? "Чтение" : "чтение";
                    break;
                case RunAction.verify:
                    retval = capital ? "Верификация" : "верификацию";
                    break;
                case RunAction.write:
                    retval = capital ? "Запись" : "запись";
                    break;
            }
            return retval;
        }

        /// <summary>
        /// The Logger singleton is shared by every instance, but lockObj is per instance, so the
        /// lock in notifyVerificationResult only orders calls on the same chip.
        /// </summary>
        private Ilog log = Logger.getInstance();
        private object lockObj = new object();

        //оповещение об начале работы со слушателем
        protected void notifyStart(RunAction action) {
            // Logged at info level through loginfi before the listener hears of the start.
            string msg = string.Format("{0} микросхемы {1}...", getActionName(action, true), this.Number);
            log.loginfi(Number, msg);
            if(ActionListener != null) {
                ActionListener.onStart(action);
            }
        }
        //оповещение о неудачной работы со слушателем
        protected void notifyFail(RunAction action) {
            string msg = string.Format("Не удалось выполнить {0} микросхемы {1}.", getActionName(action, false), this.Number);
            log.logerr(Number, msg);
            if(ActionListener != null) {
                ActionListener.onFail(action);
            }
        }
        //оповещение о прерывании работы со слушателем
        protected void notifyBreak(RunAction action) {
            string msg = string.Format("{0} микросхемы {1} прервана.", getActionName(action, true), this.Number);
            log.logerr(Number, msg);
            if(ActionListener != null) {
                ActionListener.onBreak(action);
            }
        }
        //оповещение о результате чтнеия с помощью слушателя
        protected void notifyReadResult(byte[] data) {
            String msg = string.Format("Микросхема {0} прочитана.", Number);
            log.logok(Number, msg);
            if(ReadResultListener != null) {
                ReadResultListener.onResult(data);
            }
        }
        //оповещение о результате верификации с помощью слушателя
        protected void notifyVerificationResult(List<VError> errlist, int bitserr) {
            // The lock keeps this report's lines together when calls on the same chip overlap; the
            // listener is called after the lock is released and gets the full list.
            lock(lockObj) {
                log.loginfo(Number, string.Format("Результат верификации микросхемы {0}:", Number));
                if(errlist.Count != 0) {
                    // Only the first ten mismatches are logged, each as actual value, expected
                    // value and address in hex; a list of 25 errors logs ten lines, but the
                    // summary still says 25.
                    for(int i = 0; i < 10 && i < errlist.Count; i++) {
                        var err = errlist[i];
                        log.logerr(Number, string.Format("Ошибка верификации:0x{0} вместо 0x{1} по адресу 0x{2}", err.actVal.ToString("X2"), err.expVal.ToString("X2"), err.eAddress.ToString("X4")));
                    }
                }
                int nerrs = errlist.Count;
                string msg = string.Format("Верификация микросхемы {0} завершена (ошибок {1}).", Number, nerrs);
                // An empty list is logged as success and any error as failure; bitserr goes to the
                // listener but is not logged.
                if(nerrs == 0) {
                    log.logok(Number, msg);
                } else {
                    log.logerr(Number, msg);
                }
            }
            if(VerificationResultListener != null) {
                VerificationResultListener.onResult(errlist, bitserr);
            }
        }
        //оповещение о результате записи с помощью слушат
        protected void notifyWriteResult() {
            String msg = string.Format("Микросхема {0} записана.", Number);
            log.logok(Number, msg);
            if(WriteResultListener != null) {
                WriteResultListener.onResult();
            }
        }

        //оповещение об сообщениях с помощью слушателя
        protected void notifyMessage(MessageType message) {
            if(MessageListener != null) {
                MessageListener.onMessage(message);
            }

        }
        //оповещение об ходе работы со слушателем
        protected void notifyProgress(float progress) {
            if(ProgressListener != null) {
                ProgressListener.onProgress(progress);
            }
        }


        /// <summary>
        /// размер памяти мобильного сегмента
        /// </summary>
        public int MemSize { get; protected set; }
        /// <summary>
        /// номер мобильного сегмента
        /// </summary>
        public byte Number { get; protected set; }
        /// <summary>
        /// Метка наличия данных
        /// </summary>
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// содержимое корпуса ИС 
        /// </summary>
        public byte[] Memory { get; protected set; }

        /// <summary>
        /// Data longer than MemSize throws before anything changes. Shorter data goes into a fresh
        /// zeroed buffer, so with MemSize 2048 and 1000 bytes, bytes 1000 to 2047 are zero. The old
        /// Memory array is replaced, not overwritten.
        /// </summary>
        public void onLoad(byte[] data) {
            if(data.Length > MemSize) {
                throw new IllegalDataSizeException();
            }
            this.Memory = new byte[this.MemSize];
            Array.Copy(data, this.Memory, data.Length);
            this.IsLoaded = true;
        }
        /// <summary>
        /// Unchecking drops the loaded data by swapping in a zeroed buffer and clearing IsLoaded;
        /// checking keeps whatever Memory already holds.
        /// </summary>
        public void onChecked(bool ischecked) {
            if(!ischecked) {
                this.Memory = new byte[this.MemSize];
                this.IsLoaded = false;
            }
            IsChecked = ischecked;
        }

        /// <summary>
        /// Returns a fresh copy of MemSize bytes, so callers cannot change Memory through it, and
        /// reports the chip number through the ref argument; Memory must hold at least MemSize
        /// bytes.
        /// </summary>
        public byte[] GetMemory(ref byte number) {
            number = this.Number;
            byte[] rMem = new byte[this.MemSize];
            Array.Copy(Memory, rMem, rMem.Length);
            return rMem;
        }
        /// <summary>
        /// Run state behind IsRunning; this class never assigns it.
        /// </summary>
        protected RunFlag flag;
        public abstract void Read();
        public abstract void Stop();
        public abstract void Verify();
        public abstract void Write();
    }

    class NotLoadedException : Exception {
        public NotLoadedException() : base("Не загружены данные.") {

        }
    }
    /// <summary>
    /// The message names the channel number given to the constructor.
    /// </summary>
    class NotCheckedException : Exception {
        public NotCheckedException(byte number) : base("Не выбран канал програмирования № " + number) {

        }
    }
}
