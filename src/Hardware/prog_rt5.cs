/*
 * Binds usb_programmator to the 1645RT5n device name, passing number and log through unchanged.
 */
using Fenbevel.Loggers;

namespace Fenbevel.Hardware
{
    class prog_rt5 : usb_programmator
    {
       
        public prog_rt5(byte number, Ilog log) : base("FenbevelUSBProgrammator 1645RT5n", number, log)
        {

        }
    }
}
