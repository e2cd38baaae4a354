/*
 * Listener for a channel's checked state being switched on or off.
 */
namespace Fenbevel.Interfaces {
    public interface ICheckListener {
        void onChecked(bool ischecked);
    }
}
