/*
 * Binds usb_programmator to the 1645RT4n device name, passing number and log.
 */
using Fenbevel.Loggers;

namespace Fenbevel.Hardware
{
    class prog_rt4 : usb_programmator
    {
        public prog_rt4(byte number, Ilog log) : base("FenbevelUSBProgrammator 1645RT4n", number, log)
        {

        }
    }
}
