/*
 * Process-wide logger that getInstance creates lazily and then hands out as one shared instance.
 * Each log method forwards the text to the output sink with a direction and a type, and silently
 * drops it while output is null.
 */
using Fenbevel.Interfaces;

namespace Fenbevel.Loggers
{
    public class Logger : Ilog
    {
        private static Logger instance;

        public ITextOutput output { get; set; }

        private Logger()
        {
            showDbg = false;
        }

        public static Logger getInstance()
        {
            if (instance == null)
                instance = new Logger();
            return instance;
        }

        public bool showDbg
        {
            get; set;
        }

        /// <summary>
        /// Debug lines are printed only while showDbg is true, and the constructor leaves it false.
        /// The id argument is ignored here and in every other log method.
        /// </summary>
        public void logdbg(byte id, string text)
        {
            if ((output != null) && (showDbg))
                output.print(text, direction.output, type.dbg);
        }

        /// <summary>
        /// The only method that marks its text with the input direction; the rest use output.
        /// </summary>
        public void loginfi(byte id, string text)
        {
            if (output != null)
                output.print(text, direction.input, type.inf);
        }

        public void loginfo(byte id, string text)
        {
            if (output != null)
                output.print(text, direction.output, type.inf);
        }

        public void logerr(byte id, string text)
        {
            if (output != null)
                output.print(text, direction.output, type.err);
        }

        public void logok(byte id, string text)
        {
            if (output != null)
                output.print(text, direction.output, type.ok);
        }
        public void clear()
        {
        }
    }
}
