/*
 * Supply states passed to EnUcc and reported to IUccListener.
 */
namespace Fenbevel.Hardware {
    public enum Ucc {
        disabled, _3_3, _5_5
    }
}
