/*
 * Listener handed the bytes produced by a completed chip read.
 */
namespace Fenbevel.Interfaces
{
    public interface IReadResultListener
    {
        void onResult(byte[] data);
    }
}
