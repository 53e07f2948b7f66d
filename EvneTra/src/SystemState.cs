/*
 * Names the app's run states, from start through suspend and resume to fault.
 */
namespace EvneTra
{
    //should be readonly in runtime.
    public enum SystemState
    {
        Normal, Fault, Reactivate, Suspend, Resume, AppStart
    }
}
