/*
 * Listener told which supply state the programmer switched to.
 */
namespace Fenbevel.Interfaces {
    public interface IUccListener {
        void onUccSwitch(Hardware.Ucc uprog);
    }
}
