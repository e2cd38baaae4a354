/*
 * Returns a memory copy and reports the chip number through ref.
 */
namespace Fenbevel.Interfaces {
    public interface IMemoryInterface {
        byte[] GetMemory(ref byte number);
    }
}
