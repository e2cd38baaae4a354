/*
 * Listener for the progress of a running chip operation, given as a float.
 */
namespace Fenbevel.Interfaces
{
    public interface IProgressListener
    {
        void onProgress(float progress);
    }
}
