using System.Windows.Media;
using System.Windows.Input;

namespace Fenbevel
{
    /// <summary>
    /// Элемент журнала
    /// </summary>
    public class logItem
    {
        /// <summary>
        /// Конструктор для элемента
        /// </summary>
        /// <param name="text"></param>
        /// <param name="color"></param>
        public logItem(string text, Brush color)
        {
            Text = text;
            Color = color;
            // Copies Text as it is when the command runs. Clipboard.SetText throws if Text is
            // null.
            copyCommand = new MenuCommand(() => System.Windows.Clipboard.SetText(Text));
        }

        /// <summary>
        /// Текст записи
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Цвет текста записи
        /// </summary>
        public Brush Color { get; set; }
        /// <summary>
        /// Команда копирования текста в буфер обмена
        /// </summary>
        public ICommand copyCommand { get; }
    }


}
