/*
 * Listener told that a chip write has completed.
 */
namespace Fenbevel.Interfaces {
    public interface IWriteResultListener {
        void onResult();
    }
}
