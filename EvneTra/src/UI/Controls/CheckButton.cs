/*
 * A tappable row that shows a check icon beside a text label and keeps two flags: whether it is
 * checked and whether it is verified. The constructor lays the icon and label out in a two-column
 * grid and calls Update. Update redraws the label text, the text colour and the icon from the
 * current fields. A tap toggles the checked flag and SetVerified changes the verified flag, and
 * each then calls Update again.
 */
using System;
using Xamarin.Forms;
using CyneZo.Framework;

using EvneTra;
using EvneTra.SystemBase;
using EvneTra.UI.Services;



namespace EvneTra.UI.Controls
{
	internal class CheckButton : ContentView
	{
		public CheckButton(string text, bool isChecked, Action<string> action, bool isReadonly , int height) 
		{
			this.isReadonly = true;
			verified = true;

			this.html = text;
			this.isReadonly = isReadonly;
			this.state = isChecked;

			verified = true;

			checkIcon = new XImage { VerticalOptions = LayoutOptions.Center };

			codeLabel = new CodeLabel
			{
				FontSize = LayoutService.CHECKBUTTON_FONT_SIZE,
				Spacing = 2.0, 
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = LayoutService.CHECKBUTTON_WIDTHREQUEST,
			};

			// Passes the string form of the event sender to the caller's action; with a null
			// action, clicks do nothing.
			codeLabel.SourceClicked += (sender, e) => { if (action !=null) action(sender.ToString()); };
			Grid.SetColumn(codeLabel, 1);

			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = LayoutService.CHECKBUTTON_COLUMNDEF_1 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.Children.Add(checkIcon);
			grid.Children.Add(codeLabel);
			grid.Padding = new Thickness(0);
			grid.ColumnSpacing = LayoutService.CHECKBUTTON_COLUMN;
			grid.RowSpacing =  LayoutService.CHECKBUTTON_ROW;

			Content = grid;
			this.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(UpdateState)});

			Update();
		}

		internal bool State
		{
			get { return state; }
		}


		/// <summary>
		/// Redraws only when the flag actually changes value.
		/// </summary>
		internal void SetVerified(bool ver)
		{
			if( verified != ver)
			{
				verified = ver;
				Update();
			}
		}

		internal  void Update() 
		{
			// Text starting with < stays a single element; other text is split at spaces, so "a b"
			// becomes two parts.
			codeLabel.Text = html.StartsWith("<") ? new string [] {html} : html.Split(' ');

			codeLabel.FontColor = verified ? Colors.Light : Colors.ErrorColor;

			// Index into icons: checked adds 0 and unchecked adds 2, then unverified adds 1; for
			// example, unchecked and unverified gives 3, which is Icon_Uncheck_Black.
			int offset =  state ? 0 : 2;
			offset +=  verified ? 0 : 1;

			checkIcon.Source = icons[offset];
		}

		static string[] icons = new string[] {Styles.Icon_Check, Styles.Icon_Check_Black , Styles.Icon_Uncheck, Styles.Icon_Uncheck_Black};
		private CodeLabel codeLabel;
		private XImage checkIcon;
		private string html;
		private bool state;
		private bool verified;
		private bool isReadonly;

		private void UpdateState()
		{
			if (isReadonly) { return; }  // Needed for Welcome Screen
			state = !state;
			Update();
		}
	}
}
