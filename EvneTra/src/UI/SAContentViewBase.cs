/*
 * Gives hosted views permissive defaults: actions allowed, home and exit icons shown, no indicator
 * and no title view, so the page hides its header unless a subclass sets one.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Devices;
using Xamarin.Forms;
using EvneTra.SystemBase;

namespace  EvneTra.UI
{
    public class SAContentViewBase : ContentView, ISAContentView
    {
        protected IDeviceUtils deviceUtils = ServiceRepository.GetService<IDeviceUtils>();

        public virtual bool CanPerformAction { get; protected set; } = true;

        public virtual bool HasExitIcon { get; protected set; } = true;

        public virtual bool HasHomeIcon { get; protected set; } = true;

        public virtual StatusBarStyle StatusBarStyle { get; protected set; } = StatusBarStyle.BlackOpaque;

        public virtual bool IndicatorRequired { get; protected set; }

        public virtual View TitleView { get; protected set; }

        public virtual void Back()
        {

        }

        /// <summary>
        /// Closes the indicator that the page opens for views needing one, so overrides should call
        /// the base.
        /// </summary>
        public virtual void UpdateUI(object state)
        {
            deviceUtils.CloseIndicator();
        }
    }
}
