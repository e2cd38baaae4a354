/*
 * Listener for USB state changes, tagged with the programmer number.
 */
namespace Fenbevel.Interfaces {
    public interface IUsbStateListener {
        void onUsbState(UsbState state, byte prog_number);
    }
}
