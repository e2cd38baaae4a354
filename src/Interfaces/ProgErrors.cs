/*
 * Programmer fault codes 100 to 104, raised by the sector and reply checks.
 */
namespace Fenbevel.Interfaces {
    public enum ProgErrors {
        sector_read_err = 100,
        sector_write_err = 101,
        usb_fail = 102,
        cmd_or_lasr_err = 103,
        ucc_err = 104
    }
}
