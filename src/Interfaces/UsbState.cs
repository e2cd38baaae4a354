/*
 * USB link states; usb_programmator reports connected and error.
 */
namespace Fenbevel.Interfaces {
    public enum UsbState {
        undef,
        connected,
        error
    }
}
