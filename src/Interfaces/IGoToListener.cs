/*
 * Listener asked to move to the given memory address.
 */
namespace Fenbevel.Interfaces {
    public interface IGoToListener {
        void GoTo(int address);
    }
}
