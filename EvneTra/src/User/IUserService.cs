/*
 * Entry points for the login flow and the profile: Start picks the first view, Login advances the
 * steps, and UpdateProfile saves and optionally uploads.
 */
namespace EvneTra.User
{
    //states:
    //SI - ?,not registered
    //   - VIP,registered
    // (if SI reached 3 times, can not retry latter...)
    //
    public interface IUserService
    {
        User CurrentUser { get; }

        bool ShouldLogin { get; }

        void BacktoLogin();

        void Login();

        void Start();

        void UpdateProfile(bool upload = true);
    }
}
