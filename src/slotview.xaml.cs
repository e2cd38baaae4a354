/*
 * WPF control for one programming slot. It shows the slot number, loaded file name, USB and
 * supply-voltage indicators, the running action and its progress, and a check area that selects
 * the slot. User actions go out through the listener properties the owner assigns, and device and
 * operation events come back through the implemented listener interfaces. Visual updates from
 * those callbacks are queued with Dispatcher.BeginInvoke, so the callbacks may be raised off the
 * UI thread. Queued updates run in call order, which several callbacks rely on. The control starts
 * disabled and is enabled when USB becomes connected or an operation starts.
 */
using Fenbevel.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Fenbevel
{
    public partial class View : UserControl,
                                    IUccListener,
                                    IUsbStateListener,
                                    IProgressListener,
                                    IActionListener,
                                    IReadResultListener,
                                    IWriteResultListener,
                                    IVerificationResultListener
    {
        /// <summary>
        /// Registered under the name Checked with default false. WPF bindings set the value
        /// directly, bypassing the Checked wrapper and its listener calls.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
                    DependencyProperty.
                    Register("Checked", typeof(bool), typeof(View), new UIPropertyMetadata(false));

        /// <summary>
        /// Default is the empty string. The directory stripping in the FileName wrapper applies
        /// only to code that goes through the wrapper.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
                    DependencyProperty.
                    Register("FileName", typeof(string), typeof(View), new UIPropertyMetadata(""));

        byte number;
        public byte Number
        {
            get => number;
            // Also writes the title text, so Number must be set on the UI thread.
            set { number = value; Title = number.ToString(); }
        }

        string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        public bool Checked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            // ICActions is read without a null check, so it must be assigned before Checked is
            // written. While an operation runs, the change is ignored.
            set
            {
                if (ICActions.IsRunning)
                {
                    return;
                }
                Action action = () => 
                {
                    this.SetValue(IsCheckedProperty, value);
                    OnPropertyChanged("Checked");
                };
                // Invoke, not BeginInvoke, so the new value is stored before the listeners below
                // are told about it.
                this.Dispatcher.Invoke(action);
                notifyCheck(value);
                // Checking asks the owner to detect the chip; unchecking clears the action,
                // progress and file name.
                if (value)
                {
                    notifyDetect();
                }
                else
                {
                    initControls();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set
            {
                // Keeps the text after the last backslash, so C:\dir\a.hex becomes a.hex. Without
                // a backslash, LastIndexOf gives -1 and the whole text is kept. A null value
                // throws.
                var lfi = value.LastIndexOf(@"\");
                var fn = value.Substring(lfi + 1);
                this.SetValue(FileNameProperty, fn);
                OnPropertyChanged("FileName");
            }
        }

        public Chip.IC ICActions { get; set; }
        public ILoader LoadListener { get; set; }
        public ICheckListener CheckListener { get; set; }
        public IMemoryInterface MemoryInterface { get; set; }
        public IHexOpener HexOpener { get; set; }
        public IDetectable DetectListener { get; set; }
        public IFileOpener FileOpener { get; set; }

        string _fileName = string.Empty;

        public View()
        {
            InitializeComponent();
            toggleControls(false);
        }

        void notifyCheck(bool ischecked)
        {
            if (CheckListener != null)
            {
                CheckListener.onChecked(ischecked);
            }
        }
        
        void notifyDetect()
        {
            if (DetectListener != null)
            {
                DetectListener.Detect();
            }

        }
        /// <summary>
        /// Hides and resets the progress bar, then clears the action, progress and file-name texts.
        /// Both steps are queued, so they run in this order.
        /// </summary>
        void initControls()
        {
            toggleProgress(false);
            Action action = () =>
            {
                tbAction.Text = "";
                tbProgress.Text = "";
                FileName = "";
            };
            this.Dispatcher.BeginInvoke(action);

        }

        /// <summary>
        /// Enables or disables the whole control and sets its background from the locked_control or
        /// allowed_control application resource, which must hold a Color.
        /// </summary>
        void toggleControls(bool isdetected)
        {
            Action action = () =>
            {
                this.IsEnabled = isdetected;
                if (!isdetected)
                {
                    borderOuter.Background = new SolidColorBrush((Color)App.Current.Resources["locked_control"]);
                }
                else
                {
                    borderOuter.Background = new SolidColorBrush((Color)App.Current.Resources["allowed_control"]);
                }
            };
            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Disabling gridIC stops its mouse handler, so the slot cannot be toggled during an
        /// operation.
        /// </summary>
        void toggleCheckButton(bool state)
        {
            Action action = () =>
            {
                gridIC.IsEnabled = state;
            };
            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Only connected and error change the LED; any other state leaves the last colour.
        /// </summary>
        void toggleUsbLed(UsbState state)
        {
            Action action = () =>
            {
                Color color;
                switch (state)
                {
                    case UsbState.connected:
                        color = (Color)App.Current.Resources["usb_connected"];
                        recUSB.Fill = new SolidColorBrush(color);
                        recUSB.Effect = new DropShadowEffect() { Color = color, Direction = 5, ShadowDepth = 0, BlurRadius = 5 };
                        break;
                    case UsbState.error:
                        color = (Color)App.Current.Resources["usb_error"];
                        recUSB.Fill = new SolidColorBrush(color);
                        recUSB.Effect = new DropShadowEffect() { Color = color, Direction = 5, ShadowDepth = 0, BlurRadius = 5 };
                        break;
                    default:
                        break;
                }
            };
            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// A disabled supply shows its colour without a glow, and each voltage setting glows in its
        /// own colour. Other values leave the LED unchanged.
        /// </summary>
        void toggleUccLed(Hardware.Ucc ucc)
        {

            Action action = () =>
            {
                Color color;
                switch (ucc)
                {
                    case Hardware.Ucc.disabled:
                        color = (Color)App.Current.Resources["ucc_disabled"];
                        recUcc.Fill = new SolidColorBrush(color);
                        recUcc.Effect = null;
                        break;
                    case Hardware.Ucc._3_3:
                        color = (Color)App.Current.Resources["ucc_3_3"];
                        recUcc.Fill = new SolidColorBrush(color);
                        recUcc.Effect = new DropShadowEffect() { Color = color, Direction = 5, ShadowDepth = 0, BlurRadius = 5 };
                        break;
                    case Hardware.Ucc._5_5:
                        color = (Color)App.Current.Resources["ucc_5_5"];
                        recUcc.Fill = new SolidColorBrush(color);
                        recUcc.Effect = new DropShadowEffect() { Color = color, Direction = 5, ShadowDepth = 0, BlurRadius = 5 };
                        break;
                    default:
                        break;
                }
            };
            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// The {0:0} format rounds to a whole number, so 73.6 shows as 74%.
        /// </summary>
        void updateProgress(float progress)
        {

            Action action = () =>
            {
                progressBar.Value = progress;
                tbProgress.Text = string.Format("{0:0}%", progress);
            }; 

            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// This also restores the white text colour that showResult replaces. Callers therefore
        /// queue toggleProgress before showResult, or the result would be wiped.
        /// </summary>
        void toggleProgress(bool state)
        {
            Action action = () =>
            {
                // Resets the bar to 0 and clears the text whether the bar is shown or hidden.
                progressBar.IsIndeterminate = false;
                progressBar.Value = 0;
                tbProgress.Foreground = Brushes.White;
                tbProgress.Text = "";
                progressBar.Visibility = state ? Visibility.Visible : Visibility.Hidden;
            }; 

            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Maps the action to its label; any other action shows an empty label.
        /// </summary>
        void showActionName(RunAction runaction)
        {

            string name = "";
            switch (runaction)
            {
                case RunAction.read:
                    name = "Чтение";
                    break;
                case RunAction.verify:
                    name = "Верификация";
                    break;
                case RunAction.write:
                    name = "Запись";
                    break;
            }

            Action action = () =>
            {
                tbAction.Text = name;
            }; 
            Dispatcher.BeginInvoke(action);

        }

        void showResult(bool isok)
        {
            Action action = () =>
            {
                if (isok)
                {
                    var color = (Color)App.Current.Resources["usb_connected"];
                    tbProgress.Foreground = new SolidColorBrush(color);
                    tbProgress.Text = "Oк";
                }
                else
                {
                    var color = (Color)App.Current.Resources["usb_error"];
                    tbProgress.Foreground = new SolidColorBrush(color);
                    tbProgress.Text = "Ошибка";
                    // A failed verification replaces the full verification label with a shortened
                    // one.
                    if(tbAction.Text=="Верификация")
                    {
                        tbAction.Text = "Верифи...";
                    }
                    
                }
                
            }; 

            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Asks FileOpener for a path and contents, hands the bytes to LoadListener, and shows the
        /// file name only after the load succeeds. A size rejected by the loader offers a retry
        /// that calls openfile again, and declining returns false. If the opener reports failure, a
        /// message is shown and true is returned.
        /// </summary>
        bool openfile()
        {
            var data = new byte[0];
            var filePath = string.Empty;
            if (FileOpener.Open(ref filePath, ref data))
            {
                try
                {
                    LoadListener.onLoad(data);
                }
                catch (Chip.IllegalDataSizeException e)
                {
                    var msg = new errMsg(e.Message + " Повторить?");
                    if (!msg.Show(errMsg.Buttons.ok_cancel))
                    {
                        return false;
                    }
                    else
                    {
                        return openfile();
                    }
                }
                // Set directly rather than through setFileName, since this runs on the UI thread
                // from the load button.
                FileName = filePath;
            }
            else
            {
                var msg = new errMsg("Не удалось загрузить файл.");
                msg.Show(errMsg.Buttons.ok);
            }
            return true;
        }

        /// <summary>
        /// Queued counterpart of FileName for use from the listener callbacks.
        /// </summary>
        void setFileName(string text)
        {
            Action action = () => { FileName = text; };
            Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Returns an empty string when the dialog is cancelled or closed.
        /// </summary>
        string getOpenFilePath()
        {
            string filepath = "";

            //вызов диалога на открытие файла
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            //получение результата из диалога
            var result = dlg.ShowDialog();

            //если результат значимый - возвращается путь к файлу.
            if (result == true)
            {
                filepath = dlg.FileName;
            }
            return filepath;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Loading needs both the loader and the file opener; without either, the click does
            // nothing.
            if (LoadListener == null)
                return;
            if (FileOpener == null)
                return;
            openfile();
        }

        private void gridIC_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Goes through the Checked setter, so the toggle is ignored during an operation and
            // notifies the listeners otherwise.
            Checked = !Checked;
        }

        private void btnHEX_Click(object sender, RoutedEventArgs e)
        {
            byte[] mem = null;
            byte prog_num = 0;
            if (MemoryInterface != null)
            {
                // GetMemory fills prog_num, which is passed with the shown file name and the
                // memory to HexOpener.
                mem = MemoryInterface.GetMemory(ref prog_num);
            }
            else
            {
                return;
            }
            if (HexOpener != null)
            {
                HexOpener.Open(prog_num, FileName, mem);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets the progress and texts each time the control is loaded.
            initControls();
        }

        #region interfaces
        public void onProgress(float progress)
        {
            updateProgress(progress);
        }

        public void onUccSwitch(Hardware.Ucc uprog)
        {
            toggleUccLed(uprog);
        }

        public void onUsbState(UsbState state, byte prog_number)
        {
            // The LED follows every report, but enabling happens only on a change into connected.
            // Repeated connected reports therefore do not clear a running action's texts.
            toggleUsbLed(state);
            switch (state)
            {
                case UsbState.connected:
                    if (usbState != UsbState.connected)
                    {
                        initControls();
                        toggleControls(true);
                    }
                    break;
                case UsbState.error:
                    toggleControls(false);
                    // On error the slot is disabled and unchecked; the uncheck is ignored while an
                    // operation is still running.
                    Checked = false;
                    break;
                default:
                    break;
            }
            // Stored last so the check above compares with the previous report.
            usbState = state;
        }

        /// <summary>
        /// Last reported USB state. It starts at the enum's default value, so the first connected
        /// report enables the control unless that default is connected.
        /// </summary>
        UsbState usbState;

        public void onStart(RunAction action)
        {
            // The check area stays disabled until onFail, onBreak or a result callback re-enables
            // it.
            toggleCheckButton(false);
            showActionName(action);
            toggleControls(true);

            switch (action)
            {
                default:
                    break;
                case RunAction.read:
                    toggleProgress(true);
                    // A read clears the shown file name; the read result later labels the slot
                    // with a memory-contents name.
                    setFileName("");
                    break;
                case RunAction.write:
                    toggleProgress(true);
                    break;
                case RunAction.verify:
                    toggleProgress(true);
                    break;
            }
        }

        public void onFail(RunAction action)
        {
            toggleCheckButton(true);
            toggleProgress(false);
            // Queued after toggleProgress, so the error text survives its reset.
            showResult(false);
        }

        /// <summary>
        /// A break hides the progress and frees the check area but shows no result.
        /// </summary>
        public void onBreak(RunAction action)
        {
            toggleCheckButton(true);
            toggleProgress(false);
        }
        
        void IReadResultListener.onResult(byte[] data)
        {
            toggleProgress(false);
            toggleCheckButton(true);
            showResult(true);
            // The slot is labelled with a fixed memory-contents name instead of a file name.
            setFileName("содержимое_памяти");
        }

        void IWriteResultListener.onResult()
        {
            toggleProgress(false);
            showResult(true);
            toggleCheckButton(true);
        }

        public void onResult(List<VError> errList, int biterrs)
        {
            toggleProgress(false);
            // Success only when no byte differed; the bit count is not shown.
            showResult(errList.Count == 0);
            toggleCheckButton(true);
        }

        #endregion

        private void BtnBreak_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no IC object is assigned.
            ICActions?.Stop();
        }
    }
}
