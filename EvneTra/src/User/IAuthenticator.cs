/*
 * An authenticator states which mode it handles and reports the outcome of its check as a bool.
 */
namespace EvneTra.User
{
    public interface IAuthenticator
    {
        AuthenticationMode SupportedMode { get; }

        bool Authenticate();
    }
}
