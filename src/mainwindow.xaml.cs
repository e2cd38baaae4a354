/*
 * Main window of an eight-slot chip programmer. getType runs on a worker thread when the window is
 * built and on each device arrival or removal message. It probes which programmer family is
 * attached, updates the title and control panel, rebuilds the slots when the family changes, then
 * asks each slot to detect. Menu handlers apply load, read, write, verify, reset and stop to every
 * built slot. The hex editor shows one slot's data through Open, remembers that slot in
 * hexOpenerNumber, and can push edits back, save to disk or load a file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Fenbevel.Hardware;
using Fenbevel.Interfaces;
using Fenbevel.Loggers;
using System.ComponentModel;
using Microsoft.Win32;
using Fenbevel.Properties;
using Fenbevel.Files;
using System.IO;
using System.Threading;
using System.Windows.Interop;
using Fenbevel.Chip;

namespace Fenbevel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IHexOpener, IGoToListener
    {
        /// <summary>
        /// Dependency properties backing FileName, Number and IsOpenButtonVisible. Their defaults
        /// are empty text, empty text and true.
        /// </summary>
        private static readonly DependencyProperty FileNameProperty = DependencyProperty.Register
            ("FileName", typeof(string), typeof(MainWindow), new UIPropertyMetadata(""));
        private static readonly DependencyProperty NumberProperty = DependencyProperty.Register
            ("Number", typeof(string), typeof(MainWindow), new UIPropertyMetadata(""));
        private static readonly DependencyProperty IsOpenButtonVisibleProperty = DependencyProperty.Register
            ("IsOpenButtonVisible", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(true));

        /// <summary>
        /// Raised by OnPropertyChanged both for the dependency-property wrappers and for the plain
        /// fields DeviceType and DevName.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set
            {
                if (value != "")
                    SetValue(FileNameProperty, value);
                else
                    SetValue(FileNameProperty, "");          // Empty file name

                // Raised on every assignment, even when the value has not changed.
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Write-only wrapper; the value can be read back only through NumberProperty.
        /// </summary>
        public string Number
        {
            set
            {
                SetValue(NumberProperty, value);
                OnPropertyChanged("Number");
            }
        }

        public bool IsOpenButtonVisible
        {
            get { return (bool)GetValue(IsOpenButtonVisibleProperty); }
            set
            {
                SetValue(IsOpenButtonVisibleProperty, value);
                OnPropertyChanged("IsOpenButtonVisible");
            }
        }

        /// <summary>
        /// Programmer family found on USB; UNDEF means neither family answered the probe.
        /// </summary>
        public enum DType
        {
            UNDEF = 0,
            _8CH_RT4 = 1,
            _8CH_RT5 = 2
        }

        /// <summary>
        /// Chip memory size in bytes for each family. It sizes the blank hex buffer and sets the
        /// GoTo upper bound: RT4 gives 2048 bytes and addresses 0 to 2047.
        /// </summary>
        public enum MSize
        {
            M_RT4 = 2048,
            M_RT5 = 8192
        }

        private DType deviceType;
        public DType DeviceType
        {
            get { return deviceType; }
            set
            {
                // Skips the notification when the type is unchanged, so repeated polls that find
                // the same family raise nothing.
                if (DeviceType == value)
                    return;
                deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        private string devname;
        public string DevName
        {
            get { return devname; }
            set
            {
                devname = value;
                OnPropertyChanged("DevName");
            }
        }

        /// <summary>
        /// Programmer number of the slot whose data the hex editor shows. 0xff is stored when the
        /// editor is closed or reset; initSlots gives its programmers only numbers 1 to 8, so 0xff
        /// matches none of them.
        /// </summary>
        private byte hexOpenerNumber
        {
            get;
            set;
        }

        public listLogVM logVM { get; set; }

        /// <summary>
        /// Win32 device-change message and its arrival and removal-complete event codes, checked in
        /// WndProc.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// Filled by initSlots. Entries stay null until a family is known, which is why every loop
        /// over the array skips nulls.
        /// </summary>
        private ICSlot[] slots = new ICSlot[8];
        /// <summary>
        /// Family the current slots were built for. getType compares against it so that a USB event
        /// with no change of family does not rebuild them.
        /// </summary>
        private DType slotsType = DType.UNDEF;

        private Logger mlogger = Logger.getInstance();
        private Ilog log;

        private IFileOpener fileOpener = new DialogFileOpener();

        /// <summary>
        /// The window is its own DataContext, so bindings read its properties. Log output goes to
        /// logVM before InitializeComponent runs.
        /// </summary>
        public MainWindow()
        {
            DataContext = this;
            logVM = new listLogVM();
            log = mlogger;
            mlogger.output = logVM;
            mlogger.showDbg = false;
            InitializeComponent();
            DeviceType = DType.UNDEF;
            // Not awaited: construction finishes while detection runs in the background.
            getType();
        }
        private async void getType()
        {
            await Task.Run(() =>
            {
                // Probes RT4 before RT5. While nothing answers, it retries: one first probe and at
                // most five more, each followed by a 500 ms pause, so about 2.5 s pass before it
                // settles on UNDEF.
                DType d = getDeviceType();
                int count = 0;
                while (d == DType.UNDEF)
                {
                    d = getDeviceType();
                    Thread.Sleep(500);
                    count++;
                    if (count == 5)
                        break;
                }
                // Assigned on the worker thread, so the change notification is raised off the UI
                // thread.
                DeviceType = d;
                switch (DeviceType)
                {
                    case DType.UNDEF:
                        {
                            // Controls are touched only through Dispatcher.Invoke because this
                            // code runs on a thread-pool thread. UNDEF disables the whole control
                            // panel.
                            this.Dispatcher.Invoke(() => {
                                tbName.Text = "Не определен";
                                panControls.IsEnabled = false; 
                            });
                            break;
                        }
                    case DType._8CH_RT4:
                        {
                            this.Dispatcher.Invoke(() => {
                                tbName.Text = "Программатор для 1645РТ4"; panControls.IsEnabled = true;
                            });
                            break;
                        }
                    case DType._8CH_RT5:
                        {
                            this.Dispatcher.Invoke(() => {
                                tbName.Text = "Программатор для 1645РТ5"; panControls.IsEnabled = true;
                            });
                            break;
                        }
                }
                // Slots are rebuilt on the UI thread, and only for a type they were not built for;
                // with UNDEF or the same type the old ICSlot objects, their data and running jobs
                // stay in the array unchanged.
                this.Dispatcher.Invoke(() =>
                {
                    if (DeviceType != DType.UNDEF && DeviceType != slotsType)
                    {
                        slotsType = DeviceType;
                        initSlots();
                    }
                });
                // Runs on the worker thread once the slots are settled; while no slots are built
                // it does nothing.
                detect();

            });
        }

        /// <summary>
        /// The window handle exists only from this point, so the WndProc hook is added here rather
        /// than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Arrival and removal both re-run the full detection. handled is left false and zero is
        /// returned, so the message goes on to normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch ((int)wParam)
                {
                    case DBT_DEVICEREMOVECOMPLETE:
                        {
                            getType();
                        }
                        break;
                    case DBT_DEVICEARRIVAL:
                        {
                            getType();
                        }
                        break;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Calls Detect on each built slot's programmer and skips null entries.
        /// </summary>
        private void detect()
        {
            foreach (ICSlot s in slots)
                if (s != null)
                    s.detectable.Detect();
        }

        /// <summary>
        /// Fills a buffer the size of the current family's chip with value and shows it. Any type
        /// other than RT4, including UNDEF, gets the 8192-byte RT5 size.
        /// </summary>
        private void initHexRedactor(byte value)
        {
            byte[] data = new byte[DeviceType == DType._8CH_RT4 ? (int)MSize.M_RT4 : (int)MSize.M_RT5];

            for (int i = 0; i < data.Length; i++)
                data[i] = value;

            MemoryStream memoryStream = new MemoryStream(data);
            HexEdit.Stream = memoryStream;
        }

        /// <summary>
        /// Builds throwaway programmers numbered 0 only to ask whether any device of that family is
        /// attached. When both families are present, RT4 wins.
        /// </summary>
        private DType getDeviceType()
        {
            prog_rt4 device = new prog_rt4(0, log);
            if (device.IsAnyDeviceConnected())
                return DType._8CH_RT4;
            prog_rt5 device2 = new prog_rt5(0, log);
            if (device2.IsAnyDeviceConnected())
                return DType._8CH_RT5;
            return DType.UNDEF;
        }

        /// <summary>
        /// Replaces all eight entries for the current family, pairing each view element with a
        /// programmer number; UNDEF leaves the array as it is. For RT4, index 4 holds view _6 with
        /// number 6 and index 5 holds view _5 with number 5, so index and number differ there.
        /// Lookups by slot, as in ButtonHexLoadToMem_Click, go through GetNumber rather than the
        /// index.
        /// </summary>
        private void initSlots()
        {
            switch (DeviceType)
            {
                case DType._8CH_RT5:
                    slots[0] = new ICSlot(IC1645.ICType.RT5, _1, new prog_rt5(1, log), this);
                    slots[1] = new ICSlot(IC1645.ICType.RT5, _2, new prog_rt5(2, log), this);
                    slots[2] = new ICSlot(IC1645.ICType.RT5, _3, new prog_rt5(3, log), this);
                    slots[3] = new ICSlot(IC1645.ICType.RT5, _4, new prog_rt5(4, log), this);
                    slots[4] = new ICSlot(IC1645.ICType.RT5, _5, new prog_rt5(5, log), this);
                    slots[5] = new ICSlot(IC1645.ICType.RT5, _6, new prog_rt5(6, log), this);
                    slots[6] = new ICSlot(IC1645.ICType.RT5, _7, new prog_rt5(7, log), this);
                    slots[7] = new ICSlot(IC1645.ICType.RT5, _8, new prog_rt5(8, log), this);
                    break;
                case DType._8CH_RT4:
                    slots[0] = new ICSlot(IC1645.ICType.RT4, _1, new prog_rt4(1, log), this);
                    slots[1] = new ICSlot(IC1645.ICType.RT4, _2, new prog_rt4(2, log), this);
                    slots[2] = new ICSlot(IC1645.ICType.RT4, _3, new prog_rt4(3, log), this);
                    slots[3] = new ICSlot(IC1645.ICType.RT4, _4, new prog_rt4(4, log), this);
                    slots[4] = new ICSlot(IC1645.ICType.RT4, _6, new prog_rt4(6, log), this);
                    slots[5] = new ICSlot(IC1645.ICType.RT4, _5, new prog_rt4(5, log), this);
                    slots[6] = new ICSlot(IC1645.ICType.RT4, _7, new prog_rt4(7, log), this);
                    slots[7] = new ICSlot(IC1645.ICType.RT4, _8, new prog_rt4(8, log), this);
                    break;
                case DType.UNDEF:
                    break;
            }
            
        }

        /// <summary>
        /// Collects the numbers of chips that are checked but have no data, joined with ", ", and
        /// trims the trailing separator. It returns true only when the list is empty; for example,
        /// missing chips 2 and 5 give "2, 5" and false.
        /// </summary>
        private bool checkLoad(out string numbers)
        {
            numbers = string.Empty;
            foreach (ICSlot s in slots)
            {
                if (s != null)
                {
                    if ((!s.ic.IsLoaded) && (s.ic.IsChecked))
                        numbers = numbers + s.ic.Number + ", ";
                }
            }
            if (!numbers.Equals(string.Empty))
                numbers = numbers.Remove(numbers.Length - 2, 2);
            return numbers.Equals(string.Empty);
        }

        /// <summary>
        /// Read throws NotCheckedException for an unchecked chip, and those throws are counted. The
        /// "nothing selected" message needs eight counted throws, so it appears only when all eight
        /// entries exist and none is checked.
        /// </summary>
        private void readAll()
        {
            int checkCount = 0;
            foreach (ICSlot s in slots)
            {
                if (s != null)
                {
                    try
                    {
                        s.ic.Read();
                    }
                    catch (NotCheckedException)
                    {
                        checkCount++;
                    }
                }
            }
            if (checkCount == slots.Length)
                new errMsg("Не выбрана ни одна микросхема!").Show(errMsg.Buttons.ok);
        }

        /// <summary>
        /// Opens one file through fileOpener and loads the same bytes into every slot, checking
        /// each slot first. A size error shows its message and stops at once. Slots before the
        /// failing one keep the new data and file name, the failing slot stays checked without a
        /// new name, and later slots are untouched.
        /// </summary>
        private void loadAll()
        {
            string fileName = string.Empty;
            byte[] data = null;

            if (fileOpener.Open(ref fileName, ref data))
            {
                foreach (ICSlot s in slots)
                {
                    if (s != null)
                    {
                        s.view.Checked = true;
                        try
                        {
                            s.loader.onLoad(data);
                        }
                        catch (IllegalDataSizeException ex)
                        {
                            new errMsg(ex.Message).Show(errMsg.Buttons.ok);
                            return;
                        }
                        s.view.FileName = fileName;
                    }
                }
            }
            else
            {
                new errMsg("Не удалось загрузить файл.").Show(errMsg.Buttons.ok);
            }
        }

        /// <summary>
        /// Unchecks every slot that is not running; running chips keep their selection.
        /// </summary>
        private void resetAll()
        {
            foreach (ICSlot s in slots)
                if (s != null)
                {
                    if (!s.ic.IsRunning)
                    {
                        s.view.Checked = false;
                    }
                }
        }

        /// <summary>
        /// Starts nothing while any checked chip lacks data. It then tries Write on every slot:
        /// unchecked slots are counted, and a NotLoadedException shows its message without stopping
        /// the remaining slots.
        /// </summary>
        private void writeAll()
        {
            int checkCount = 0;
            string names;
            if (!checkLoad(out names))
            {
                // The suffix is chosen by the length of the joined text. A single one-character
                // entry such as "3" has length 1 and takes the second form; "3, 7" takes the
                // first.
                new errMsg(string.Format("Не загружены данные для микросхем{0} {1}.", names.Length > 1 ? "" : "ы", names)).Show(errMsg.Buttons.ok);
                return;
            }
            foreach (ICSlot s in slots)
            {
                if (s != null)
                {
                    try
                    {
                        s.ic.Write();
                    }
                    catch (NotCheckedException)
                    {
                        checkCount++;
                    }
                    catch(NotLoadedException ex)
                    {
                        new errMsg(ex.Message).Show(errMsg.Buttons.ok);
                    }
                }
            }
            if (checkCount == slots.Length)
                new errMsg("Не выбрана ни одна микросхема!").Show(errMsg.Buttons.ok);
        }

        /// <summary>
        /// Same data check and counting as writeAll, but it calls Verify and uses different
        /// suffixes in the missing-data message.
        /// </summary>
        private void verifyAll()
        {
            int checkCount = 0;
            string names;
            if (!checkLoad(out names))
            {
                new errMsg(string.Format("Не загружены данные для микросхем{0} {1}.", names.Length > 1 ? "ы" : "у", names)).Show(errMsg.Buttons.ok);
                return;
            }
            foreach (ICSlot s in slots)
            {
                if (s != null)
                {
                    try
                    {
                        s.ic.Verify();
                    }
                    catch (NotCheckedException)
                    {
                        checkCount++;
                    }
                    catch (NotLoadedException ex)
                    {
                        new errMsg(ex.Message).Show(errMsg.Buttons.ok);
                    }
                }
            }
            if (checkCount == slots.Length)
                new errMsg("Не выбрана ни одна микросхема!").Show(errMsg.Buttons.ok);
        }

        /// <summary>
        /// Asks every built slot's chip to stop. It is used by the break-all menu item and when the
        /// window closes.
        /// </summary>
        private void stopAll()
        {
            foreach (ICSlot s in slots)
            {
                if (s != null)
                    s.ic.Stop();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            initHexRedactor(0x00);
            // While the type is still UNDEF this does nothing, and getType builds the slots once
            // detection finishes.
            initSlots();           
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            stopAll();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any left-button press on the window starts a drag move of the window.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            ButtonOpenMenu.Visibility = Visibility.Hidden;
            ButtonCloseMenu.Visibility = Visibility.Visible;
        }

        private void ButtonCloseMenu_Click(object sender, RoutedEventArgs e)
        {
            ButtonOpenMenu.Visibility = Visibility.Visible;
            ButtonCloseMenu.Visibility = Visibility.Hidden;
        }
        
        private void lviLoadAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            loadAll();
        }
        private void lviRead_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            readAll();
        }

        private void lviBurn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Writing asks for confirmation first; reading, verifying and resetting do not.
            if (new errMsg("Записать выбранные микросхемы?").Show(errMsg.Buttons.ok_cancel))
                writeAll();
        }
        private void lviVerify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            verifyAll();
        }

        private void lviReset_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            resetAll();
        }

        private void lviBreakAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (new errMsg("Прервать все?").Show(errMsg.Buttons.ok_cancel))
                stopAll();
        }

        /// <summary>
        /// Drops the link to the slot so that load-to-memory no longer matches any slot. The editor
        /// contents are not touched here.
        /// </summary>
        private void ButtonHexClose_Click(object sender, RoutedEventArgs e)
        {
            hexOpenerNumber = 0xff;
        }

        /// <summary>
        /// Opening the editor from here starts a zero-filled buffer sized for the current family.
        /// It clears the file name and slot number, shows the open button, and ties the editor to
        /// no slot.
        /// </summary>
        private void ButtonHexOpen_Click(object sender, RoutedEventArgs e)
        {
            initHexRedactor(0x00);
            FileName = "";

            Number = "";
            IsOpenButtonVisible = true;
            hexOpenerNumber = 0xff;
        }

        private void ButtonLogOpen_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Pushes the whole editor buffer into the slot whose programmer number equals
        /// hexOpenerNumber. The file name then gets one trailing "*", removing any earlier "*"
        /// first, so "a.bin*" stays "a.bin*" instead of growing.
        /// </summary>
        private void ButtonHexLoadToMem_Click(object sender, RoutedEventArgs e)
        {
            foreach (ICSlot s in slots)
            {
                if (s != null && s.prg.GetNumber() == hexOpenerNumber)
                {
                    byte[] buf = HexEdit.GetAllBytes();
                    s.loader.onLoad(buf);
                    FileName = FileName.Replace("*", string.Empty);
                    FileName = string.Format("{0}*", FileName);
                    s.view.FileName = FileName;
                }
            }
        }

        /// <summary>
        /// Cancelling the dialog shows nothing.
        /// </summary>
        private void ButtonHexSave_Click(object sender, RoutedEventArgs e)
        {            
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "(*.bin)|*.bin";
            saveFileDialog.RestoreDirectory = true;
            // Stays true unless reading the editor or writing the file throws. Any exception
            // becomes the one generic error message.
            bool saved = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    HexEdit.SelectionStart = 0;
                    HexEdit.SelectionStop = 0;
                    byte[] data = HexEdit.GetAllBytes();
                    File.WriteAllBytes(saveFileDialog.FileName, data);
                }
                catch (Exception)
                {
                    saved = false;
                }
            }
            else
                return;

            if (!saved)
                new errMsg("Не удалось сохранить файл.").Show(errMsg.Buttons.ok);

        }

        /// <summary>
        /// Loads a file into the editor only. No slot changes and hexOpenerNumber keeps its value,
        /// so a later load-to-memory still targets the slot last opened.
        /// </summary>
        private void ButtonHexLoad_Click(object sender, RoutedEventArgs e)
        {
            string fileName = string.Empty;
            byte[] data = null;

            if (fileOpener.Open(ref fileName, ref data))
            {
                MemoryStream memoryStream = new MemoryStream(data);
                HexEdit.Stream = memoryStream;
                HexEdit.SelectionStart = 0;
                HexEdit.SelectionStop = 0;
                FileName = fileName;
            }
            else
                new errMsg("Не удалось загрузить файл.").Show(errMsg.Buttons.ok);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
        private void About_Click(object sender, RoutedEventArgs e)
        {
            abtWin abt = new abtWin();
            abt.Show();
        }

        /// <summary>
        /// Called by a slot to show its data. It remembers the slot number for load-to-memory,
        /// hides the open button, plays the HexOpen storyboard and shows a stream over the given
        /// bytes.
        /// </summary>
        public void Open(byte number, string filename, byte[] data)
        {
            hexOpenerNumber = number;
            FileName = filename;
            Number = number.ToString();
            IsOpenButtonVisible = false;
            Console.WriteLine(number+"");
            Storyboard sb = this.FindResource("HexOpen") as Storyboard;
            sb.Begin();

            MemoryStream memoryStream = new MemoryStream(data);
            HexEdit.Stream = memoryStream;
            HexEdit.SelectionStart = 0;
            HexEdit.SelectionStop = 0;
        }

        /// <summary>
        /// Called back by the goTo dialog; scrolls to the address and collapses the selection onto
        /// it.
        /// </summary>
        public void GoTo(int address)
        {
            HexEdit.SetPosition(address, 1);
            HexEdit.SelectionStart = address;
            HexEdit.SelectionStop = address;
        }

        private void CommandBinding_CanGoTo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_GoTo(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog opens only while the hex grid has a positive width. Its upper bound is
            // the last address of the current family: 2047 for RT4 and 8191 for any other type.
            if (GridHex.Width > 0)
            {
                int max = deviceType == DType._8CH_RT4 ? (int)MSize.M_RT4 - 1 : (int)MSize.M_RT5 - 1;
                new goTo(this, max).Show();
            }
        }
    }

}
