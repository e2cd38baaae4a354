/*
 * Logging keyed by an id byte at several levels, with a switch for debug output and clearing.
 */
namespace Fenbevel.Loggers {
    public interface Ilog {
        bool showDbg { get; set; }
        void logdbg(byte id, string text);
        void loginfi(byte id, string text);
        void loginfo(byte id, string text);
        void logerr(byte id, string text);
        void logok(byte id, string text);
        void clear();
    }
}
