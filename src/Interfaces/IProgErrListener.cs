/*
 * Listener for programmer faults reported as ProgErrors codes.
 */
namespace Fenbevel.Interfaces {
    public interface IProgErrListener {
        void onError(ProgErrors err);
    }
}
