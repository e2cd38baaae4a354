/*
 * Dialog for typing a hexadecimal memory address. The key handler filters keys, toggles the Go
 * button, and colours the text red when it is not hex or exceeds maxaddr. Go passes the parsed
 * address to the listener and closes the dialog.
 */
using Fenbevel.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Fenbevel;

namespace Fenbevel
{
    /// <summary>
    /// Логика взаимодействия для goTo.xaml
    /// </summary>
    public partial class goTo : Window
    {
        private IGoToListener goToListener;
        private int maxaddr;

        public goTo(IGoToListener listener, int maxaddr)
        {
            InitializeComponent();
            goToListener = listener;
            this.maxaddr = maxaddr;
            Owner = Application.Current.MainWindow;
        }

        public bool Show()
        {
            this.ShowDialog();
            return true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void ButtonGo_Click(object sender, RoutedEventArgs e)
        {
            if (goToListener != null)
            {
                int addr = 0;
                try
                {
                    // Parsing is base 16, so "1F" gives 31; text that does not parse leaves the
                    // dialog open and sends nothing.
                    addr = Convert.ToInt32(tbAddr.Text, 16);
                }
                catch (Exception)
                {
                    return;
                }
                goToListener.GoTo(addr);
                base.Close();
            }
        }

        private void tbAddr_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown fires before the pressed key reaches the text box, so tb.Text below still
            // holds the text from before this key.
            TextBox tb = (TextBox)sender;
            
            //разрешение или запрет на кнопки
            if (e.Key == Key.Return)
            {
                // Enter takes the same path as the Go button; that handler does not use the null
                // arguments.
                ButtonGo_Click(null, null);
            }

            ButtonGo.IsEnabled = tb.Text != "";

            string list = "abcdefABCDEF0123456789"; //Буфер для проверки
            KeyConverter conv = new KeyConverter();
            string str = conv.ConvertToString(e.Key);

            // A key passes only if its name, with "NumPad" removed, is a substring of list:
            // "NumPad7" becomes "7" and passes, while "Tab" is blocked.
            str = str.Replace("NumPad", "");

            if (!list.Contains(str)) //Если сравнение не удачно
            {
                e.Handled = true; //Отменить ввод символа
            }

            //Вывод в цвете введенного адреса памяти
            int addr = 0;
            try
            {
                addr = Convert.ToInt32(tbAddr.Text, 16);

            }
            catch (Exception)
            {
                tb.Foreground = Brushes.Red;
                return;
            }

            // With maxaddr 0x3FF, the text "400" parses to 1024, which is above 1023, so the text
            // turns red.
            if (addr > maxaddr)
            {
                tb.Foreground = Brushes.Red;
                return;
            }
            
            tb.Foreground = Brushes.White;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbAddr.Focus();
        }
    }
}
