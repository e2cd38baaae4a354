// Stand-in for the WPFHexaEditor package (not served here): only the members that MainWindow calls.
// It holds the bytes of the stream it is given and shows them as hex rows, an offset and 16 bytes
// a row.
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfHexaEditor
{
    public class HexEditor : UserControl
    {
        private const int ROW_LENGTH = 16;
        private byte[] bytes = new byte[0];
        private readonly ListBox rows = new ListBox { FontFamily = new FontFamily("Consolas") };

        public HexEditor()
        {
            Content = rows;
        }

        /// <summary>
        /// Takes the stream's bytes from its current position to its end.
        /// </summary>
        public Stream Stream
        {
            set
            {
                var copy = new MemoryStream();
                value.CopyTo(copy);
                bytes = copy.ToArray();
                rows.Items.Clear();
                for (int offset = 0; offset < bytes.Length; offset += ROW_LENGTH)
                {
                    var row = BitConverter.ToString(bytes, offset, Math.Min(ROW_LENGTH, bytes.Length - offset));
                    rows.Items.Add(offset.ToString("X8") + "  " + row.Replace('-', ' '));
                }
            }
        }

        public long SelectionStart { get; set; }
        public long SelectionStop { get; set; }

        public byte[] GetAllBytes()
        {
            return (byte[])bytes.Clone();
        }

        /// <summary>
        /// Brings the row that holds position into view and selects it.
        /// </summary>
        public void SetPosition(long position, long byteLength)
        {
            long row = position / ROW_LENGTH;
            if (position < 0 || row >= rows.Items.Count)
                return;
            rows.SelectedIndex = (int)row;
            rows.ScrollIntoView(rows.SelectedItem);
        }
    }
}
