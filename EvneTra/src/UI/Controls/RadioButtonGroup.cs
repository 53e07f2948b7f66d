/*
 * Shows only a fixed placeholder label with the text RadioButtonGroup.
 */
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
	class RadioButtonGroup: ContentView
	{
		public RadioButtonGroup()
		{
			Content = new Label { Text = "RadioButtonGroup" };
		}
	}
}
