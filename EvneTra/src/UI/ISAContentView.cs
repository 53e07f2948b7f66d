/*
 * Describes what a content view tells its hosting page: title icons, status bar style and
 * indicator needs, plus back handling and state updates.
 */
using EvneTra.SystemBase;
using Xamarin.Forms;

namespace EvneTra.UI
{
    public interface ISAContentView
    {
        bool CanPerformAction { get; }

        bool HasExitIcon { get; }

        bool HasHomeIcon { get; }

        StatusBarStyle StatusBarStyle { get; }

        bool IndicatorRequired { get; }

        View TitleView { get; }

        void Back();

        void UpdateUI(object state);
    }
}
