/*
 * Text sink interface, plus the direction and message kind of each printed line.
 */
namespace Fenbevel.Loggers {
    public enum direction {
        input,
        output
    }
    public enum type {
        ok,
        err,
        inf,
        dbg
    }
    public interface ITextOutput {
        void print(string text, direction dir, type type);
        void clear();
    }
}
