/*
 * Declares a plain enumeration of seven named state values.
 */
namespace EvneTra.User
{
    //NotRegistedStates
    public enum UserLoginState
    {
        /// <summary>
        /// Declaration order sets the values, from None as 0 (the default) to Registered as 6.
        /// </summary>
        None, Begin, Optional, Faild, TryCountExpired, Success, Registered
    }
}
