/*
 * Receives progress reports as a message plus a float progress value.
 */
namespace EvneTra.UI
{
    public interface ICompletedCallback
    {
        void Update(string msg, float progress);
    }
}
