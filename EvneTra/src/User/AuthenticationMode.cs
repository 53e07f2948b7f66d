/*
 * Ways a user can authenticate; each User stores one.
 */
namespace EvneTra.User
{
    public enum AuthenticationMode
    {
        None, Password
    }
}
