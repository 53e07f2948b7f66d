/*
 * Offers GetAuthenticator, which takes an AuthenticationMode and returns an IAuthenticator, behind
 * a private constructor.
 */
namespace EvneTra.User
{
    public class AuthenticationFactory
    {
        private AuthenticationFactory()
        {
        }

        public IAuthenticator GetAuthenticator(AuthenticationMode mode)
        {
            return null;
        }
    }
}
