/*
 * Receives data to load into a chip's memory image.
 */
namespace Fenbevel.Interfaces {
    public interface ILoader {
        void onLoad(byte[] data);
    }
}
