/*
 * Shared helpers for the Android editor renderers. One asks a view to take focus and then shows
 * the soft keyboard for it. One hides the keyboard on the UI thread. The third gives an EditText a
 * padded, single-line, optionally borderless look in a given text color.
 */
using Android.Views;
using Android.Content;
using Android.Views.InputMethods;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls
{
	using CyneZo.Framework.Logging;
	using Android.Widget;
	
	internal class EditorRendererHelper
	{
		private static int LineWidth = UIUtils.ConvertDpToPixel(2);
		private static LoggingService log = LoggingService.Instance;

		internal static void OpenKeyboard(ViewGroup view)
		{
			view.RequestFocus(FocusSearchDirection.Down);
			var imm = (InputMethodManager)UIUtils.MainActivity.GetSystemService(Context.InputMethodService);
			imm.ShowSoftInput(view, ShowFlags.Implicit);
		}
		


		internal static void Closekeyboard(TextView control)
		{
			UIUtils.MainActivity.RunOnUiThread(() => {
				// The focused view's window token is preferred; the passed control is used only
				// when the activity has no focused view, and nothing is hidden if both are null.
				var topView = UIUtils.MainActivity.CurrentFocus == null ? control : UIUtils.MainActivity.CurrentFocus;
				if (topView != null)
				{
					var imm = (InputMethodManager)UIUtils.MainActivity.GetSystemService(Context.InputMethodService);
					imm.HideSoftInputFromWindow(topView.WindowToken, HideSoftInputFlags.None);
				}
			});
		}


		internal static void InitEdit(EditText edit, Xamarin.Forms.Color textColor, bool focusableInTouchMode = true, bool cursorVisiable = true, bool useAndroidBorder = false)
		{
			edit.SetPadding(UIUtils.EditorPaddingH, 0, 0, UIUtils.EditorPaddingH);
			edit.SetMaxLines(1);
			edit.SetLines(1);
			edit.SetSingleLine();
			if (!useAndroidBorder)edit.SetBackgroundColor(Android.Graphics.Color.Transparent);
			edit.FocusableInTouchMode = focusableInTouchMode;
			edit.SetCursorVisible(cursorVisiable);
			edit.SetTextColor(textColor.ToAndroid());
		}
	}
}
