using System;
using System.Runtime.InteropServices;

namespace Ralrono
{
    //Класс для чтения и записи буфера сектора
    /*
     CreateFile - создают или инициализируют линию связи с файлом.
     При работе с накопителями, CreateFile возвращает дескриптор устройства, который определяет линию связи
     CloseHandle закрывается для освобождения дескриптор устройства после завершения программы.
     ReadFile и WriteFile - читает и пишет в файл или на устройстве ввода/вывода (I/O).
     SetFilePointer - используется, чтобы установить указатель удаляемого файла.
     */
    internal class Sector
    {
        /// <summary>
        /// Sector 7 starts at byte 512 * 7 = 3584 = 0xE00. The device ID signature lives at the
        /// start of that sector.
        /// </summary>
        const int SECTOR_SIZE = 512; // Размер сектора
        const int SECTOR_NUMBER = 7; // Номер сектора для чтения / записи
        private string _usbDeviceID;
        private IntPtr _hDevice;
        private bool _isConnected;
        private byte[] _rdBuff;
        private byte[] _wrBuff;

        //т.е. что нам нужно (параветры для второй функции далее)
        const uint FILE_ATTRIBUTE_NORMAL = 0x80; //Файл не имеет других атрибутов.
                                                 //Этот атрибут действителен только если используется самостоятельно.
        const uint GENERIC_WRITE = 0x40000000;   //Режим запись
        const uint GENERIC_READ = 0x80000000;    //Режим чтения
        const uint FILE_SHARE_READ = 0x00000001; //Файл может быть открыт для чтения другими процессами.
        const uint FILE_SHARE_WRITE = 0x00000002;//Файл может быть открыт для записи другими процессами.
        const uint OPEN_EXISTING = 0x00000003;
        const uint FILE_BEGIN = 0x0;
        const uint FILE_FLAG_NO_BUFFERING = 0x20000000;
        const uint FILE_FLAG_WRITE_THROUGH = 0x80000000;

        /// <summary>
        /// Открытие файла, функция создаёт, открывает, очищает, обрезает файл, приложение или устройство.
        /// </summary>
        /// <param name="FileName">Имя файла или устройства.</param>
        /// <param name="DesiredAccess">Доступ к файлу. Доступы могут быть такими: Чтение, запись, чтение и запись или устройства без доступов</param>
        /// <param name="ShareMode">Режим совместного доступа для других процессов.</param>
        /// <param name="SecurityAttributes">Атрибуты безопасности. Сейчас равно 0.</param>
        /// <param name="CreationDisposition">Действие для существующих и несуществующих файлов.</param>
        /// <param name="FlagsAndAttributes">Флаги и атрибуты файла.</param>
        /// <param name="hTemplateFile">Обработчик на файл с расширенными атрибутами, используемый для создания файла. Счас равно 0.</param>
        /// <returns></returns>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr CreateFile(
            string FileName, uint DesiredAccess, uint ShareMode,
            uint SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, int hTemplateFile);

        /// <summary>
        /// Читает данные из указанного устройства или файла. Чтение начинается с позиции, которую указывает файловый указатель.
        /// </summary>
        /// <param name="hFile">Дескриптор устройства или файла для чтения. Файл должен быть создан с флагом GENERIC_READ.</param>
        /// <param name="lpBuffer">Указатель на буфер, который получает данные, считанные из файла или устройства.
        /// Буфер должен иметь достаточный размер для хранения прочитанных данных.</param>
        /// <param name="nNumberOfBytesToRead">Количество байтов для чтения из файла или устройства.</param>
        /// <param name="lpNumberOfBytesRead">Указатель на переменную, которая получает количество байтов, считанных синхронным способом.
        /// После завершения чтения читаются фактические байты.</param>
        /// <param name="lpOverlapped">Указатель на структуру OVERLAPPED, используемую для асинхронного чтения.</param>
        /// <returns></returns>
        [DllImport("kernel32", SetLastError = true)]
        static unsafe public extern bool ReadFile(
            IntPtr hFile, void* lpBuffer, int nNumberOfBytesToRead, int* lpNumberOfBytesRead, int lpOverlapped);

        /// <summary>
        /// Перемещает указатель файла заданного файла.
        /// </summary>
        /// <param name="hFile">Дескриптор файла, содержащего указатель файла для перемещения.</param>
        /// <param name="lDistanceToMove">Младший 32-битный для перемещения указателя файла.</param>
        /// <param name="lpDistanceToMoveHigh">Указатель на старшие 32 бита значения расстояния перемещения с знаковым расширением.</param>
        /// <param name="dwMoveMethod">Начальная точка для перемещения указателя файла. Эти значения определены в winbase.h.</param>
        /// <returns></returns>
        [DllImport("kernel32", SetLastError = true)]
        static public extern bool SetFilePointer(
            IntPtr hFile, uint lDistanceToMove, uint lpDistanceToMoveHigh, uint dwMoveMethod);

        /// <summary>
        /// Записывает данные в файл или устройств, начиная с позиции, указанной файловым указателем.
        /// </summary>
        /// <param name="handle">Дескриптор файла, в который производится запись.</param>
        /// <param name="buffer">Указатель на буфер, содержащий данные для записи в файл или устройство</param>
        /// <param name="numBytesToWrite">Количество байтов для записи в файл или устройство.</param>
        /// <param name="numBytesWritten">Указатель на переменную, которая получает количество записанных байтов при использовании синхронного хэндла</param>
        /// <param name="lpOverlapped">Указатель на структуру OVERLAPPED, используемую для асинхронных операций записи.
        /// Для (hFile параметр идентифицирует файл с флагом FILE_FLAG_OVERLAPPED).</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        static unsafe private extern bool WriteFile(
            IntPtr handle, void* buffer, int numBytesToWrite, int* numBytesWritten, int lpOverlapped);

        /// <summary>
        ///  Закрывает открытый дескриптор объекта.
        /// </summary>
        /// <param name="handle">Дескриптор для закрытия.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        static private extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Функция класса сектор
        /// </summary>
        /// <param name="_usbDeviceID">Строка для номера устройства</param>
        public Sector(string _usbDeviceID)
        {
            //Входной параметр - USB ID устройства в Windows
            this._usbDeviceID = _usbDeviceID;
            // Both buffers are exactly one sector long. An ID longer than 512 characters would
            // overrun the write buffer in the loop below.
            _rdBuff = new byte[SECTOR_SIZE];
            _wrBuff = new byte[SECTOR_SIZE];

            // Each character is cut to its low byte. Only IDs made of characters below 256 can
            // match the bytes read back from the drive.
            for (int i = 0; i < _usbDeviceID.Length; i++) //Заносим наш serial number в буфер записи
            {
                _wrBuff[i] = (byte)_usbDeviceID[i];
            }


            _isConnected = false;
        }

        /// <summary>
        /// Функция для чтения буфера
        /// </summary>
        /// <returns></returns>
        //Функция для чтения буфера
        public byte[] GetRdBuff()
        {
            return _rdBuff;
        }

        /// <summary>
        /// Функция для получения
        /// </summary>
        /// <returns></returns>
        // Функция для получения дескриптора устройства
        public unsafe bool DetectDeviceHandle()
        {
            // Raw physical drive paths are used, so reads and writes bypass any file system on the
            // drive.
            string deviceName = "\\\\.\\PHYSICALDRIVE"; //Определяем имя устройства через API Windows
            // Probes PHYSICALDRIVE0 through PHYSICALDRIVE10, which is 11 drives, because the
            // programmer may be numbered after the fixed disks.
            for (int i = 0; i <= 10; i++) //Пробегаемся по устройствам с индексами от 0 до 10 (Наш может оказаться после HDD)
            {
                bool flag = true; //Буфер для выставления флага, в случае если Serial numbers не совпадают
                IntPtr hndl = CreateFile(deviceName + i, //Открываем соединение с устройством
                GENERIC_WRITE | GENERIC_READ, //Подключаем как файл для чтения/записи
                FILE_SHARE_READ | FILE_SHARE_WRITE, //Режимы общего доступа к файлу для чтения и записи
                0,
                OPEN_EXISTING, //Открываем только существующее устройство
                FILE_ATTRIBUTE_NORMAL,
                0);
                SetFilePointer(hndl, SECTOR_SIZE * SECTOR_NUMBER, 0, FILE_BEGIN); //Перемещаемся на сектор 7, 512*7 = 0xE00
                byte[] buf = new byte[SECTOR_SIZE];
                int numRead = 0; //Количество прочитанных байтов
                fixed (byte* lpSector = buf) //Указатель на буфер
                {
                    ReadFile(hndl, lpSector, SECTOR_SIZE, &numRead, 0);
                }
                // A drive matches when the first ID.Length bytes of sector 7 equal the ID
                // characters in order.
                for (int j = 0; j < _usbDeviceID.Length; j++)
                {
                    if (_usbDeviceID[j] != buf[j]) //Если символы порядковых номеров не совпадают...
                    {
                        flag = false; 
                        break;//то выходим
                    }
                }

                if (flag) //Эти два разных эрея совпали, это наше устройство
                {
                    // The matching handle stays open in _hDevice and is released by Close() or by
                    // the next detection. Every other probed handle is closed below.
                    if (_isConnected)
                        Close();
                    _hDevice = hndl;
                    _isConnected = true;
                    // The event is raised directly, so a handler must be attached before detection
                    // runs.
                    DeviceDetected(true);
                    return true;
                }

                CloseHandle(hndl); //Не наше устройство - закрываем дескриптор
            }

            DeviceDetected(false);
            return false;
        }

        /// <summary>
        /// Функция для проверки соединения с устройством
        /// </summary>
        /// <param name="devclassname"></param>
        /// <returns></returns>
        public unsafe bool CheckDeviceIsConnected(string devclassname) //Функция для проверки соединения с устройством
        {
            string deviceName = "\\\\.\\PHYSICALDRIVE"; //Определяем имя устройства через API Windows

            for (int i = 0; i <= 10; i++) //Пробегаемся по устройствам с индексами от 0 до 10 (Наш может оказаться после HDD)
            {
                bool flag = true;

                //Открываем соединение с устройством
                IntPtr hndl = CreateFile(deviceName + i, //Свойства те же, что и выше
                GENERIC_WRITE | GENERIC_READ,
                FILE_SHARE_READ | FILE_SHARE_WRITE,
                0,
                OPEN_EXISTING,
                FILE_ATTRIBUTE_NORMAL,
                0);

                //Перемещаемся на сектор 7
                SetFilePointer(hndl, SECTOR_SIZE * SECTOR_NUMBER, 0, FILE_BEGIN);
                byte[] buf = new byte[SECTOR_SIZE];
                int numRead = 0; //Количество прочитанных байтов
                fixed (byte* lpSector = buf)
                {
                    ReadFile(hndl, lpSector, SECTOR_SIZE, &numRead, 0);
                }
                CloseHandle(hndl); //Дескриптор больше не нужен

                for (int j = 0; j < devclassname.Length; j++)
                {
                    if (devclassname[j] != buf[j])
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Функция для закрытия
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // Releases the handle kept by the last successful DetectDeviceHandle. Call it once
            // after that detection.
            bool closed = CloseHandle(_hDevice);
            if (closed)
                _isConnected = false;

            return closed;
        }

        public event Action<bool> DeviceDetected;

        /// <summary>
        /// Функция для проверки
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            if (_isConnected)
                return true;
            return false;
        }

        //Чтение 512 байтного массива в соответствии сектором 7
        //FILE_BEGIN = 0 - начало файла
        //FILE_CURRENT = 1 начало от текущей позиции
        //FILE_END = 2 - конец
        /// <summary>
        /// Чтение сектора
        /// </summary>
        /// <param name="bytearr"></param>
        /// <returns></returns>
        public unsafe bool ReadSector(ref byte[] bytearr)
        {
            Array.Clear(bytearr, 0, bytearr.Length); //Очищаем массив

            // Offset is 512 * 7 = 3584, the same sector that holds the ID signature.
            SetFilePointer(_hDevice, SECTOR_SIZE * SECTOR_NUMBER, 0, FILE_BEGIN); //Перемещаемся на нужный нам сектор
            int numRead = 0; //Количество прочитанных байтов
            fixed (byte* lpSector = bytearr) //Указатель на массив для данных
            {
                if (!ReadFile(_hDevice, lpSector, SECTOR_SIZE, &numRead, 0)) //Запись 512 байт в этот массив
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Чтение массива байт
        /// </summary>
        /// <param name="bytearr"></param>
        /// <param name="startbyte"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        //Чтение массива байт startbyte - номер начального байта, length - количество байт для чтения
        public unsafe bool ReadBytes(ref byte[] bytearr, UInt32 startbyte, int length)
        {
            if (bytearr == null || bytearr.Length < length)
                bytearr = new byte[length];
            else
                Array.Clear(bytearr, 0, bytearr.Length); //Очищаем массив

            // Only the low 32 bits of the offset are passed, so startbyte can address at most the
            // first 4 GiB of the drive.
            SetFilePointer(_hDevice, startbyte, 0, FILE_BEGIN); //Перемещаемся на последующие нужные нам байты
            int numRead = 0; //Количество прочитанных байтов
            fixed (byte* lpSector = bytearr) //Указатель на массив для данных
            {
                if (!ReadFile(_hDevice, lpSector, length, &numRead, 0)) //Запись length байт в этот массив
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Запись сектора
        /// </summary>
        /// <param name="bytearr"></param>
        /// <returns></returns>
        public unsafe bool WriteSector(byte[] bytearr)
        {

            for (int i = 0; i < _usbDeviceID.Length; i++)
            {
                bytearr[i] = (byte)_usbDeviceID[i];
            }

            SetFilePointer(_hDevice, SECTOR_SIZE * SECTOR_NUMBER, 0, FILE_BEGIN); //Перемещаемся на нужный нам сектор
            int numWritten = 0; //Количество записанных байтов
            fixed (byte* lpSector = bytearr) //Указатель на массив данных
            {
                if (!WriteFile(_hDevice, lpSector, SECTOR_SIZE, &numWritten, 0)) //Запись 512 байт из этого массива
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Получение размера сектора
        /// </summary>
        /// <returns></returns>
        public int GetSectorSize()
        {
            return SECTOR_SIZE;
        }
    }
}
