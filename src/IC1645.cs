using Fenbevel.Chip;
using Fenbevel.Hardware;
using Fenbevel.Files;
using Fenbevel.Loggers;
using Fenbevel.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Fenbevel
{
    /// <summary>
    /// Класс чипа
    /// </summary>
    public abstract class IC1645 : BaseIC
    {
        /// <summary>
        /// Write retry budget. The counter is decremented before it is checked, so starting at 256
        /// gives at most 255 verify-and-write rounds. Each round is one recursive call.
        /// </summary>
        private const int WR_ATTEMPTS = 256; //Кол-во попыток записи
        /// <summary>
        /// Number of reads per verification round. Mismatches from all of them are ORed together
        /// before deciding whether to write again.
        /// </summary>
        private const int VER_NUMBER = 30; //Кол-во верификаций
        private IProgrammator prg; //Интерфейс программатора
        /// <summary>
        /// Passed as the high address to every programmator read and write in this class.
        /// </summary>
        protected byte HiAddr = 0;
        private Thread runThread; //Поток запуска
        private Ilog log; //Интерфейс Лог

        /// <summary>
        /// Функция чипа
        /// </summary>
        /// <param name="programmator">Устанавливает интерфейс программатора</param>
        /// <param name="log">Устанавливает интерфейс Лог</param>
        public IC1645(IProgrammator programmator, Ilog log)
        {
            this.log = log;
            flag = new RunFlag();
            prg = programmator;
            Number = prg.GetNumber(); //Выбор номера
            wrAttempts = WR_ATTEMPTS; //Макс. кол-во попыток записи
            verNumber = VER_NUMBER; //Макс. кол-во верификаций 
            // Register values for plain read, in-write verification and final verification. Read
            // and final verification share one value.
            paramRegRd = 0x20; //Параметр режима чтения
            paramRegImdtVer = 0x2F;
            paramRegFinlVer = 0x20;
        }

        /// <summary>
        /// Ошибка чтения
        /// </summary>
        private void rdErr()
        {
            // Supply is switched off before the failure is reported, and IsRunning is cleared
            // last.
            disableUcc();
            notifyFail(RunAction.read);
            IsRunning = false;
        }
        /// <summary>
        /// Ошибка записи
        /// </summary>
        private void wrErr()
        {
            disableUcc();
            notifyFail(RunAction.write);
            IsRunning = false;
        }
        /// <summary>
        /// Ошибка верификации
        /// </summary>
        private void verErr()
        {
            disableUcc();
            notifyFail(RunAction.verify);
            IsRunning = false;
        }
        /// <summary>
        /// Логгирование
        /// </summary>
        /// <param name="text">текст для отладки</param>
        private void logdbg(string text)
        {
            log.logdbg(Number, text);
        }
        /// <summary>
        /// Функция для подключения линии управления напряжением
        /// </summary>
        /// <param name="ucc">3.3 или 5.5 Вольт</param>
        /// <returns></returns>
        private bool enableUcc(Ucc ucc)
        {
            return prg.EnUcc(ucc); //Вызов программатора
        }
        /// <summary>
        /// // Функция для отключения линии управления напряжением
        /// </summary>
        /// <returns></returns>
        private bool disableUcc()
        {
            return prg.DisUcc();
        }
        private bool wrParamReg(byte preg) //Функция для настройки режима записи/чтения/верификации
        {
            return prg.SetParamReg(preg);
        }

        /// <summary>
        /// Функция для верификации значений ячейки памяти
        /// </summary>
        /// <param name="data">Массив с данными для входного буфера</param>
        /// <param name="xored">Массив для не совпавших байтов</param>
        /// <param name="errs"></param>
        /// <returns></returns>
        private bool rd_verify(byte[] data,  out byte[] xored, ref int errs)
        {
            byte[] readed = new byte[data.Length]; //Буфер для данных
            xored = null;

            if (!prg.Read(ref readed, HiAddr, false, flag)) //Чтение ячейки памяти
            {
                return false;
            }

            try
            {
                Verification.getList(data, readed, out xored, ref errs); //Верификация
            }
            catch (ArgumentException)
            {
                notifyMessage(MessageType.illegal_data_size); //Уведомление
                log.logerr(prg.GetNumber(), "Ошибка " + (int)MessageType.illegal_data_size);
                return false;
            }
            catch (OverwriteException)
            {
                notifyMessage(MessageType.overwrite); //Уведомление
                log.logerr(prg.GetNumber(), "Ошибка " + (int)MessageType.overwrite);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Функция для верификации после записи
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        private bool finalVerification(byte[] sample)
        {
            byte[] readed = new byte[sample.Length];

            // The final check reads with the third argument true, unlike the intermediate reads in
            // rd_verify.
            if (!prg.Read(ref readed, HiAddr, true, flag)) //Чтение байтов из памяти
            {
                return false;
            }

            int errs = 0; //Буфер для битых элементов

            List<VError> vList = Verification.getList(readed, sample, ref errs); //Проверка корректности записи в ячейку памяти

            if (vList.Count > 0)
            {
                notifyVerificationResult(vList, errs);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Запись на чип и проверка
        /// </summary>
        /// <param name="data">буфер данных для записи</param>
        /// <param name="n">кол-во верификаций</param>
        /// <param name="xor">не совпавшие при верификации байты</param>
        /// <param name="cntr">счетчик попыток записи неверных данных</param>
        /// <returns></returns>
        private bool wr_n_preverify(byte[] data, int n, ref byte[] xor, ref int cntr)
        {
            // Decremented before the check, so a counter of 1 fails with attempts_exceeded without
            // any read.
            cntr--; //Уменьшение кол-ва попыток записи
            logdbg("cntr=" + cntr);
            if (cntr <= 0) //Если больше нет повторений, бросить ошибку
            {
                notifyMessage(MessageType.attempts_exceeded);
                log.logerr(prg.GetNumber(), "Ошибка " + (int)MessageType.attempts_exceeded);
                return false;
            }

            // A cleared run flag ends the rounds with false, which writeIC reports as a write
            // failure.
            if (!flag.isRunning) //Если процесс не выполняется
            {
                return false; //Выгнать нафиг
            }

            //Начало верификации
            byte[] read = new byte[data.Length];
            // roundErrors only sums the mismatch counts for this round.
            int roundErrors = 0;
            for (int i = 0; i < n; i++)
            {
                bool success = false;
                byte[] x;
                try
                {
                    int errors = 0;
                    success = rd_verify(data, out x, ref errors);


                    logdbg(String.Format("ver i={0}, errs={1}", i, errors));

                    if (errors > 0)
                        roundErrors += errors;
                }
                catch (InterruptException)
                {
                    // writeIC reports the break.
                    throw;
                }
                if (!success)
                {
                    return false;
                }

                // ORing keeps a bit set if any of the n reads saw it differ.
                for (int j = 0; j < data.Length; j++)
                {
                    read[j] = (byte)(read[j] | x[j]);
                }
            }

            int bitErrors = 0;
            float progress = 0;
            // Comparing with a freshly zeroed array of the same length yields an entry only where
            // a mismatch bit is set. progress is passed on.
            List<VError> errorList = Verification.getList(read, new byte[data.Length], ref bitErrors, ref progress);

            logdbg(string.Format("Ошибок:{0}", bitErrors));
            notifyProgress(progress);
            if (errorList.Count == 0)
            {
                return true;
            }

            if (!prg.Write(read, HiAddr, false, flag)) //Запись
            {
                return false;
            }

            return wr_n_preverify(data, n, ref read, ref cntr);
        }
        /// <summary>
        /// Чтение с чипа
        /// </summary>
        private void readIC()
        {
            notifyStart(RunAction.read);
            IsRunning = true;

            if (!enableUcc(Ucc._3_3)) //Подать питание 3.3В
            {
                rdErr();
                return;
            }

            if (!wrParamReg(paramRegRd))
            {
                rdErr();
                return;
            }

            if (!enableUcc(Ucc._3_3))
            {
                rdErr();
                return;
            }

            byte[] memory = new byte[MemSize]; //Буфер памяти

            try
            {
                if (!prg.Read(ref memory, HiAddr, true, flag)) //Чтение памяти
                {
                    rdErr();
                    return;
                }
            }
            catch (InterruptException)
            {
                // Returns with supply on and IsRunning unchanged. Stop() switches supply off after
                // joining this thread.
                notifyBreak(RunAction.read);
                return;
            }

            // Power goes off and IsRunning is cleared before onLoad and the notification, so
            // listeners see the chip idle.
            disableUcc(); //Отключение напряжения

            IsRunning = false; //Процесс закончен

            onLoad(memory); //Загрузка прочитанных данных

            notifyReadResult(memory); //Уведомление о конце
        }
        /// <summary>
        /// Запись в чип
        /// </summary>
        /// <param name="data"></param>
        private void writeIC(byte[] data)
        {
            notifyStart(RunAction.write);
            IsRunning = true;

            if (!enableUcc(Ucc._3_3)) //Включение 3.3В
            {
                wrErr();
                return;
            }

            if (!wrParamReg(paramRegImdtVer)) //Настройка  немедленной верификации
            {
                wrErr();
                return;
            }

            int wrCntr = wrAttempts; //Счетчик попыток записи
            byte[] xored = new byte[MemSize]; //Буфер xored
            byte[] b = new byte[MemSize]; //Буфер для данных
            // Data is cut or zero-padded to MemSize. Example: with MemSize 1024 and 600 bytes of
            // data, bytes 600..1023 are written as 0.
            int length = MemSize > data.Length ? data.Length : MemSize;
            Array.Copy(data, xored, length);
            Array.Copy(data, b, length);
            logdbg("wr=?");

            bool result = false;
            try
            {
                result = wr_n_preverify(b, verNumber, ref xored, ref wrCntr);
            }
            catch (InterruptException)
            {
                notifyBreak(RunAction.write);
                return;
            }

            if (!result)
            {
                logdbg("wr=FAIL");
                wrErr();
                return;
            }
            logdbg("wr=OK");


            if (!wrParamReg(paramRegFinlVer)) //Настройка финальной верификации
            {
                wrErr();
                return;
            }

            logdbg("finVer(3.3)=?");
            try
            {
                result = finalVerification(b); //Верификация
            }
            catch (InterruptException)
            {
                notifyBreak(RunAction.write);
                return;
            }
            if (!result)
            {
                wrErr();
                return;
            }
            // Progress reaches 95 after the 3.3 V check and 100 only after the 5.5 V check passes.
            notifyProgress(95); //Уведомление 95%
            logdbg("finVer(3.3)=OK");


            // The same buffer is checked again at the higher supply without changing the register.
            if (!enableUcc(Ucc._5_5)) //Включение 5.5В
            {
                wrErr();
                return;
            }

            logdbg("finVer(5.5)=?"); //Верификация
            try
            {
                result = finalVerification(b);
            }
            catch (InterruptException)
            {
                notifyBreak(RunAction.write);
                return;
            }
            if (!result)
            {
                wrErr();
                return;
            }
            logdbg("finVer(5.5)=OK");
            disableUcc(); //Выключение напряжения
            IsRunning = false;
            notifyProgress(100); //Уведомление 100%
            notifyWriteResult(); //Уведомление о закончившейся записи в чип
        }
        /// <summary>
        /// Верификация чипа с выборкой
        /// </summary>
        /// <param name="sample">Образец данных для сравнения</param>
        private void verifyIC(byte[] sample)
        {
            notifyStart(RunAction.verify);
            IsRunning = true;

            if (!enableUcc(Ucc._3_3))
            {
                verErr();
                return;
            }
            if (!wrParamReg(paramRegRd)) //Настройка на стандартный режим
            {
                verErr();
                return;
            }

            byte[] memory = new byte[MemSize]; //Буфер памяти
            // The sample is cut or zero-padded to MemSize, like the write data.
            int length = MemSize > sample.Length ? sample.Length : MemSize;
            Array.Copy(sample, memory, length);
            byte[] readed = new byte[memory.Length]; //буфер буфера памяти

            bool result;
            try
            {
                result = prg.Read(ref readed, HiAddr, true, flag); //Чтение
            }
            catch (InterruptException)
            {
                notifyBreak(RunAction.verify);
                return;
            }

            if (!result)
            {
                verErr();
                return;
            }

            List<VError> vErrors = null;
            int errs = 0;
            try
            {
                vErrors = Verification.getList(readed, memory, ref errs); //Верификация
            }
            catch (Exception)
            {
                verErr();
            }

            disableUcc();
            IsRunning = false;
            notifyVerificationResult(vErrors, errs);
        }
        /// <summary>
        /// Чтение чипа 
        /// </summary>
        /// <exception cref="NotCheckedException">Чип не проверен</exception>
        public override void Read()
        {
            if (!IsChecked)
            {
                throw new NotCheckedException(Number);
            }

            if (IsRunning)
            {
                return;
            }

            IsRunning = true;
            runThread = new Thread(readIC);
            runThread.IsBackground = true;
            runThread.Start();
        }
        /// <summary>
        /// Запись в чип
        /// </summary>
        /// <exception cref="NotCheckedException">Чип не проверен</exception>
        /// <exception cref="NotLoadedException">Данные не загружены</exception>
        public override void Write()
        {
            if (!IsChecked)
            {
                throw new NotCheckedException(Number);
            }

            if (IsRunning)
            {
                return;
            }

            if (!IsLoaded)
            {
                throw new NotLoadedException();
            }

            IsRunning = true;
            runThread = new Thread(() => writeIC(Memory));
            runThread.IsBackground = true;
            runThread.Start();
        }

        /// <summary>
        /// Верификация чипа
        /// </summary>
        /// <exception cref="NotCheckedException">Чип не проверен</exception>
        /// <exception cref="NotLoadedException">Данные не загружены</exception>
        public override void Verify()
        {
            if (!IsChecked)
            {
                throw new NotCheckedException(Number);
            }

            if (IsRunning)
            {
                return;
            }

            if (!IsLoaded)
            {
                throw new NotLoadedException();
            }

            IsRunning = true;
            runThread = new Thread(() => verifyIC(Memory));
            runThread.IsBackground = true;
            runThread.Start();
        }

        /// <summary>
        /// Остановка работы с чипом
        /// </summary>
        public override void Stop()
        {
            IsRunning = false;

            if (runThread != null)
            {
                runThread.Join(); //Ожидание завершения потока
                runThread = null;
            }

            disableUcc();
        }

        /// <summary>
        /// Selects which chip class ICSlot builds.
        /// </summary>
        public enum ICType
        {
            RT4,
            RT5
        }
    }
}
