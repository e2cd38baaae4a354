/*
 * The three chip operations named in notifications and log messages.
 */
namespace Fenbevel.Interfaces {
    public enum RunAction {
        write,
        read,
        verify
    }
}
