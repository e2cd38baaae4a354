/*
 * Holds one volatile bool, so threads read the latest written value.
 */
namespace Fenbevel
{
    public class RunFlag
    {
        private volatile bool isrunning;
        public bool isRunning
        {
            get => isrunning;
            set => isrunning = value;
        }
    } 
}
