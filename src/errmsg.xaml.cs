using System.Windows;
using System.Windows.Controls;


namespace Fenbevel
{
    /// <summary>
    /// класс для вывода сообщений
    /// </summary>
    public partial class errMsg : Window
    {
        /// <summary>
        /// Stays false unless OK was clicked. Closing with X or Cancel returns false.
        /// </summary>
        bool result;

        public enum Buttons { ok, ok_cancel }; // Режимы кнопок

        /// <summary>
        /// Задает сообщение
        /// </summary>
        /// <param name="msg">сообщение</param>
        public errMsg(string msg)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            tbMessage.Text = msg; //Текст сообшения
        }
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
            // Set after Close still counts, because ShowDialog returns only after this handler
            // finishes.
            result = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
            result = false;
        }

        /// <summary>
        /// показывает сообщение с заданными кнопками
        /// </summary>
        /// <param name="buttons">кнопки</param>
        /// <returns></returns>
        public bool Show(Buttons buttons)
        {
            // In ok mode only Cancel is hidden. The X button still closes with false.
            if (buttons == Buttons.ok)
                ButtonCancel.Visibility = Visibility.Collapsed;

            return Show();
        }


        /// <summary>
        /// Показывает сообщение в режиме диалога
        /// </summary>
        /// <returns>ответ</returns>
        public bool Show()
        {
            this.ShowDialog();
            return result;
        }
    }
}
