/*
 * Implemented by objects that can look for their device on request.
 */
namespace Fenbevel.Interfaces {
    public interface IDetectable {
        void Detect();
    }
}
