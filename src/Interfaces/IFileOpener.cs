/*
 * Picks a file, returning its name and bytes and whether it succeeded.
 */
namespace Fenbevel.Interfaces {
    public interface IFileOpener {
        bool Open(ref string name, ref byte[] file);
    }
}
