/*
 * Listener told when a chip action starts, fails or is broken off.
 */
namespace Fenbevel.Interfaces {
    public interface IActionListener
    {
        void onStart(RunAction action);
        void onFail(RunAction action);
        void onBreak(RunAction action);
    }
}
