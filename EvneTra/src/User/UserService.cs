/*
 * Runs registration as a state machine over UserLoginState, keeping the user id, failed-try count
 * and last attempt time in settings. From those settings, the constructor decides whether a
 * stored, complete user is Registered or a fresh User starts. Start and Login then step through
 * the welcome, login, second login and data sync views. Register sends through ns on a background
 * task, and Ns_RegisterFeedback turns the reply into success, a retry, the third-failure view, or
 * the no-network path that restarts Login after three seconds.
 */
using CyneZo.Framework;
using CyneZo.Framework.Encryption;
using CyneZo.Framework.Mobile.Services;
using EvneTra.NOVOService;
using EvneTra.UI;
using EvneTra.UI.Views.Login;
using EvneTra.UI.Views.System;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvneTra.User
{
    class UserService : IUserService
    {
        const string Key_LastLogin = "LastLoginAt";
        const string Key_TryCount = "UserRegTryCount";
        const string Key_User = "User";
        DateTime lastLogin = DateTime.Now;
        IDataService ds;
        INovoService ns;
        ISettingService ssv = ServiceRepository.GetService<ISettingService>();
        int tryCount;
        User user;
        UserLoginState userState;

        private UserService()
        {
            //user state
            var uid = ssv.GetSetting<Guid>(Key_User, Guid.Empty);
            tryCount = ssv.GetSetting<int>(Key_TryCount, 0);
            lastLogin = ssv.GetSetting<DateTime>(Key_LastLogin, DateTime.Now);
            ds = ServiceRepository.GetService<IDataService>();
            if (uid == Guid.Empty || tryCount >= 3)
            {
                // The lockout lifts one hour after lastLogin: with three failures, a start 61
                // minutes later resets tryCount to 0 and begins at None, while a start after 30
                // minutes gives TryCountExpired.
                if (tryCount >= 3 && lastLogin.AddHours(1) < DateTime.Now)
                    tryCount = 0;
                userState = tryCount < 3 ? UserLoginState.None : UserLoginState.TryCountExpired;
                user = new User { Id = Guid.NewGuid() };
            }
            else
            {
                userState = UserLoginState.Registered;
                user = ds.LoadObject<User>(uid);
                // A stored user missing MobileNr or KVNr counts as unregistered and is replaced by
                // a new User with a new Id.
                if (user == null || string.IsNullOrWhiteSpace(user.MobileNr) ||
                    string.IsNullOrWhiteSpace(user.KVNr))
                {
                    user = new User { Id = Guid.NewGuid() };
                    userState = UserLoginState.None;
                }
            }

            this.ns = ServiceRepository.GetService<INovoService>();
            ns.RegisterFeedback += Ns_RegisterFeedback;
            ns.UploadProfileCompleted += Ns_UploadProfileCompleted;
        }

        public User CurrentUser => user;

        public bool ShouldLogin => userState != UserLoginState.Registered;

        public byte[] UserHash { get; set; }

        public void BacktoLogin()
        {
            userState = UserLoginState.Begin;
            SAContentPage.Instance.ShowView<ViewLogin>();
        }

        /// <summary>
        /// Each call advances one step: None goes to ViewLogin with tryCount, Begin goes to
        /// ViewLogin2, and Optional registers and shows ViewDatenabgleich; other states do nothing.
        /// </summary>
        public void Login()
        {
            switch (userState)
            {
                case UserLoginState.None:
                    userState = UserLoginState.Begin;
                    SAContentPage.Instance.ShowView<ViewLogin>(tryCount);
                    break;

                case UserLoginState.Begin:
                    userState = UserLoginState.Optional;
                    SAContentPage.Instance.ShowView<ViewLogin2>();
                    break;

                case UserLoginState.Optional:
                    // Register runs on a background task, so the data sync view shows at once and
                    // the result arrives later in Ns_RegisterFeedback.
                    Register();
                    SAContentPage.Instance.ShowView<UI.Views.Login.ViewDatenabgleich>();
                    break;
            }
        }

        public Task Register()
        {
            return Task.Run(() =>
           {
               // State is saved before sending, so the user id is already in settings if no reply
               // ever comes.
               SaveState();
               var forceOnLine = false;
               if (ns.NetAvaliable || forceOnLine)
               {
                   // The one-hour lockout counts from this stamp, which is set only when a send is
                   // tried.
                   lastLogin = DateTime.Now;
                   ns.Register();
               }
               else
                   OnNoNetwork();
           });
        }

        public void Start()
        {
            if (userState == UserLoginState.None
                || userState == UserLoginState.Begin
                || userState == UserLoginState.Optional)
            {
                userState = UserLoginState.None;
                SAContentPage.Instance.ShowView<ViewWelcome>();
            }
            else if (userState == UserLoginState.TryCountExpired)
                SAContentPage.Instance.ShowView<ViewNotInsured>();
        }

        /// <summary>
        /// The user is always saved; the indicator and the upload happen only when asked for and
        /// online.
        /// </summary>
        public void UpdateProfile(bool upload = true)
        {
            ds.SaveObject(user);
            if (upload && ns.NetAvaliable)
            {
                SAContentPage.Instance.ShowView<UI.Controls.ViewIndicator>();
                ns.UpdateProfile();
            }
        }

        void Ns_RegisterFeedback(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                // This is the int from NovoService.Register: the reply's first byte, or -1 after
                // an exception.
                var result = (int)sender;
                if (result == 0x10 || result == 0x20) //valid or vip
                {
                    user.IsVIP = result == 0x20;
                    ds.SaveObject(user);
                    userState = UserLoginState.Registered;
                    tryCount = 0;
                    SAContentPage.Instance.ShowView<UI.Views.Login.ViewSuccessRegistrierung>();
                    SaveState();
                    //关闭登录窗口;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Returning false runs the timer only once, closing the login three
                        // seconds after the success view.
                        Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                        {
                            SAContentPage.Instance.CloseLogin();
                            return false;
                        });
                    });
                }
                else if (result < 0)
                    OnNoNetwork();
                else
                {
                    // Any other non-negative result is a failed try: a byte of 1 takes tryCount
                    // from 0 to 1 and shows ViewLogin again with the count.
                    tryCount++;
                    // After the third failure the state stays Faild, which ShouldLogin still
                    // counts as unregistered; the constructor turns it into TryCountExpired on the
                    // next start.
                    userState = UserLoginState.Faild;
                    //3次失败，显示dialog
                    if (tryCount == 3)
                        SAContentPage.Instance.ShowView<UI.Views.Login.ViewNotInsured>();
                    else
                    {
                        userState = UserLoginState.Begin;
                        SAContentPage.Instance.ShowView<ViewLogin>(tryCount);
                    }
                    SaveState();
                }
            });
        }

        void Ns_UploadProfileCompleted(object sender, EventArgs e)
        {
            // sender isn't checked, so ProfileView follows success and failure alike.
            Device.BeginInvokeOnMainThread(() =>
            {
                SAContentPage.Instance.ShowView<ProfileView>();
            });
        }

        void OnNoNetwork()
        {
            // Runs on the main thread, so the error view follows the view Login shows after Register.
            Device.BeginInvokeOnMainThread(() =>
            {
                SAContentPage.Instance.ShowView<ViewVerbindungNichtMoeglich>();
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    // Reset to None so that Login starts over at the first login view.
                    userState = UserLoginState.None;
                    Login();
                    return false;
                });
            });
        }

        /// <summary>
        /// Key_User holds the current user's Id even before registration succeeds, since Register
        /// saves state first.
        /// </summary>
        void SaveState()
        {
            ssv.SaveSetting<Guid>(Key_User, user.Id);
            ssv.SaveSetting<int>(Key_TryCount, tryCount);
            ssv.SaveSetting<DateTime>(Key_LastLogin, lastLogin);
        }
    }
}
