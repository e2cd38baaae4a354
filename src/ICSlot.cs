/*
 * Assembles one programmer slot. The constructor creates an RT4 or RT5 chip over the given
 * programmer, then wires the chip, the programmer and the view to each other as listeners and
 * interfaces, and finally starts detection. The programmer also serves as the detection interface,
 * and the chip also serves as the loader.
 */
using System.Windows;
using Fenbevel.Chip;
using Fenbevel.Files;
using Fenbevel.Hardware;
using Fenbevel.Interfaces;
using Fenbevel.Loggers;

namespace Fenbevel
{
    /// <summary>
    /// Класс с интерфейсами чипа, программатора, обнаружения, загрузки
    /// </summary>
    internal class ICSlot
    {
        public IProgrammator prg { get; }
        public IC ic { get; }
        public IDetectable detectable { get; }
        public ILoader loader { get; }
        public View view;

        public ICSlot(IC1645.ICType ictype, View view, BaseProgrammator programmator, IHexOpener hexopener)
        {
            prg = programmator;
            detectable = programmator; //обнаружение
            this.view = view;

            BaseIC ic = null;

            // Each chip type gets its own class, and both receive the logger from
            // Logger.getInstance().
            switch (ictype)
            {
                case IC1645.ICType.RT4:
                    ic = new RT4(programmator, Logger.getInstance());
                    break;
                case IC1645.ICType.RT5:
                    ic = new RT5(programmator, Logger.getInstance());
                    break;
            }

            this.ic = ic;
            loader = ic;

            programmator.UccListener = view;
            programmator.UsbStateListener = view;
            ic.ProgressListener = view;
            programmator.ProgressListener = view;
            ic.ActionListener = view;
            ic.ReadResultListener = view;
            ic.WriteResultListener = view;
            ic.VerificationResultListener = view;

            view.FileOpener = new DialogFileOpener();
            view.LoadListener = ic;
            view.CheckListener = ic;
            view.ICActions = this.ic;
            view.DetectListener = programmator;
            view.MemoryInterface = ic;
            view.HexOpener = hexopener;
            // Invoke runs the assignment synchronously on the view's UI thread, so this works even
            // when the constructor runs on another thread.
            view.Dispatcher.Invoke(() => view.Number = programmator.GetNumber());

            // Detection starts only after every listener and interface above has been assigned.
            detectable.Detect();
        }
    }
}
