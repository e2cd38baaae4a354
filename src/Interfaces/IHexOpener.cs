/*
 * Receives a chip number, file name and bytes to open.
 */
namespace Fenbevel.Interfaces {
    public interface IHexOpener {
        void Open(byte number, string filename, byte[] data);
    }
}
