/*
 * Builds a modal overlay: a dimmed black backdrop with a light message card centred over it,
 * holding text, an optional image, an optional error line and, in the Dialog style, a Yes/No
 * toolbar. The constructor creates every view once, and the properties then add or remove those
 * views from their containers rather than rebuilding them. Show stores a callback and fades the
 * backdrop and card in through Update, and Close fades them out. The OK button and the close icon
 * pass the stored callback to Close, while No passes null. Setting DialogStyle calls UpdateLayout,
 * which swaps the close icon for the toolbar and adjusts paddings.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using CyneZo.Framework.Mobile.Devices;
using XFExtensions.Controls.Abstractions;
using EvneTra.SystemBase;
using EvneTra.UI.Services;

namespace EvneTra.UI.Controls
{
	internal class DialogView : ContentView
	{
		public DialogView() : base()
		{
			// The right edge gets no padding because the close icon's column carries its own right
			// padding. cellPaddingHalf drops the bottom edge instead and is used for the text when
			// the toolbar sits below it.
			cellPadding = new Thickness(LayoutService.DIALOGVIEW_GRID_PADDING, LayoutService.DIALOGVIEW_GRID_PADDING, 0, LayoutService.DIALOGVIEW_GRID_PADDING);
			cellPaddingHalf = new Thickness(LayoutService.DIALOGVIEW_GRID_PADDING, LayoutService.DIALOGVIEW_GRID_PADDING, LayoutService.DIALOGVIEW_GRID_PADDING, 0);
			lblTxt = new Label();
			lblError = new Label()
			{
				Style = Styles.LabelErrorMessage,
				FontSize = LayoutService.FONT_SIZE_14
			};
			txtContainer = new ContentView()
			{
				Content = lblTxt,
				Padding = paddingZero
			};
			// The image fills the card minus padding and the close column on both sides. For
			// example, a 360 wide screen with padding 10 and column 40 gives 360 - 2 * (10 + 40 +
			// 10) = 240.
			double imgWidth = LayoutService.ScreenWidth
											-
											(
												2 * (LayoutService.DIALOGVIEW_GRID_PADDING + LayoutService.DIALOGVIEW_GRID_COLUMNDEF_2 + LayoutService.DIALOGVIEW_GRID_PADDING)
											);
			img = new XImage()
			{
				WidthRequest = imgWidth,
			};
			btClose = new ContentView()
			{
				Content = new XImage()
				{
					Source = Styles.Icon_Close,
					VerticalOptions = LayoutOptions.StartAndExpand,
					WidthRequest = LayoutService.DIALOGVIEW_BTCLOSE_WIDTH
				},
				Padding = new Thickness(0, 0, LayoutService.DIALOGVIEW_GRID_PADDING, 0),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				GestureRecognizers =
						{
							new TapGestureRecognizer()
							{
								// The lambda reads the callback field when the tap fires, not now,
								// so it uses whatever Show last stored.
								Command = new Command(() => Close(callback))
							}
						}
			};
			// Puts the close icon in the grid's second, fixed-width column; the message stays in
			// column 0.
			Grid.SetColumn(btClose, 1);
			// Holds a caller-supplied view that is added to mainGrid only when View is set to a
			// non-null value.
			view = new ContentView()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0, 0, 0, LayoutService.DIALOGVIEW_VIEW_PADDING_BOTTOM)
			};
			msgContainer = new StackLayout()
			{
				Children = {
							txtContainer,
							img
						},
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			btCancel = new Button()
			{
				Text = LanguageDefinitions.TxtNo.ToUpper(),
				FontFamily = Styles.TextFontFamily_Bold,
				BackgroundColor = Colors.Light,
				TextColor = Colors.Blue,
				FontSize = LayoutService.FONT_SIZE_14,
				BorderWidth = LayoutService.DIALOGVIEW_BTCANCEL_BORDERWIDTH,
				BorderColor = Colors.Blue,
				BorderRadius = LayoutService.DIALOGVIEW_BTCANCEL_BORDERRADIUS,
				Command = new Command(() => Close(null))
			};
			// OK runs the stored callback through Close, while Cancel passes null, so only OK and
			// the close icon trigger it.
			btOk = new Button()
			{
				Text = LanguageDefinitions.TxtYes.ToUpper(),
				FontFamily = Styles.TextFontFamily,
				BackgroundColor = Colors.Light,
				TextColor = Colors.Blue,
				FontSize = LayoutService.FONT_SIZE_14,
				BorderWidth = LayoutService.DIALOGVIEW_BTOK_BORDERWIDTH,
				BorderColor = Colors.Blue,
				BorderRadius = LayoutService.DIALOGVIEW_BTOK_BORDERRADIUS,
				Command = new Command(() => Close(callback))
			};
			// OK stays in column 0 by default and Cancel goes to column 1. The toolbar is not
			// placed anywhere here; UpdateLayout appends it for the Dialog style.
			Grid.SetColumn(btCancel, 1);
			toolbar = new Grid()
			{
				ColumnDefinitions =
				{
					new ColumnDefinition()
					{
						Width = new GridLength(LayoutService.DIALOGVIEW_TOOLBAR_COLUMNDEF_1, GridUnitType.Star)
					},
					new ColumnDefinition()
					{
						Width = new GridLength(LayoutService.DIALOGVIEW_TOOLBAR_COLUMNDEF_2, GridUnitType.Star)
					}
				},
				Children = {
							btOk,
							btCancel
						},
				Padding = new Thickness(0),
				RowSpacing = LayoutService.DIALOGVIEW_TOOLBAR_ROWSPACING,
				ColumnSpacing = LayoutService.DIALOGVIEW_TOOLBAR_COLUMNSPACING
			};
			// Starts fully transparent, like the backdrop, so nothing shows until Show animates
			// the opacities up. The tree built here already matches the Message layout, so nothing
			// changes until DialogStyle is set.
			grid = new Grid()
			{
				BackgroundColor = Colors.Light,
				Opacity = 0,
				ColumnDefinitions =
						{
							new ColumnDefinition()
							{
								Width = new GridLength(LayoutService.DIALOGVIEW_GRID_COLUMNDEF_1, GridUnitType.Star)
							},
							new ColumnDefinition()
							{
								Width = new GridLength(LayoutService.DIALOGVIEW_GRID_COLUMNDEF_2 + LayoutService.DIALOGVIEW_GRID_PADDING, GridUnitType.Absolute)
							}
						},
				Children =
						{
							msgContainer,
							btClose
						},
				Padding = cellPadding,
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			back = new StackLayout()
			{
				BackgroundColor = Color.Black,
				Opacity = 0
			};
			// No rows or columns are defined, so the backdrop, the centred card and any added view
			// share one cell and stack on top of each other, later children drawn above.
			mainGrid = new Grid()
			{
				Children =
						{
							back,
							new ContentView()
							{
								VerticalOptions = LayoutOptions.CenterAndExpand,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								Padding = new Thickness(LayoutService.DIALOGVIEW_MAINGRID_PADDING),
								Content = grid
							}
						},
				RowSpacing = 0,
			};
			Content = mainGrid;
		}

		/// <summary>
		/// These are the opacities reached at the end of Show; Update scales them by the animation
		/// value.
		/// </summary>
		private double backOpacity = 0.5;
		private double gridOpacity = 0.9;
		private Thickness cellPadding;
		private Thickness cellPaddingHalf;
		private Thickness paddingZero = new Thickness(0);

		#region View
		private StackLayout back;
		private Grid grid;
		private Grid toolbar;
		private Button btOk;
		private Button btCancel;
		private ContentView btClose;
		private Grid mainGrid;
		private ContentView view;
		private StackLayout msgContainer;
		private XImage img;
		private Label lblError;
		private ContentView txtContainer;
		private Label lblTxt;
		#endregion

		#region Properties
		private string imgSource = null;
		private DialogStyle dialogStyle = DialogStyle.Message;
		/// <summary>
		/// This is the action stored by Show and run when OK or the close icon is tapped.
		/// </summary>
		private System.Action callback;
		#endregion

		#region Public Members
		public DialogStyle DialogStyle
		{
			get
			{
				return dialogStyle;
			}
			set
			{
				dialogStyle = value;
				UpdateLayout();
			}
		}

		public string ErrorMessage
		{
			get
			{
				return lblError.Text;
			}
			set
			{
				// A null or empty message removes the error label but leaves its old text in
				// place. Otherwise the label is appended once at the end of the message stack and
				// its text is updated.
				if (string.IsNullOrEmpty(value))
				{
					if (msgContainer.Children.Contains(lblError))
						msgContainer.Children.Remove(lblError);
				}
				else
				{
					if (!msgContainer.Children.Contains(lblError))
						msgContainer.Children.Add(lblError);
					lblError.Text = value;
				}
			}
		}

		public string ImageSource
		{
			get
			{
				return imgSource;
			}
			set
			{
				imgSource = value;
				img.Source = imgSource;
				// Only the second platform slot gets an action. On that platform, the image gets a
				// height of 200 when a source is set, or 0 to collapse it, and the stack is
				// re-laid out to apply it.
				DeviceHardware.OnPlatform(
					null,
					() =>
					{
						img.MinimumHeightRequest = string.IsNullOrWhiteSpace(imgSource) ? 0 : 200;
						img.HeightRequest = img.MinimumHeightRequest;
						msgContainer.ForceLayout();
					},
					null,
					null
				);
			}
		}

		public FormattedString Message
		{
			get
			{
				return lblTxt.FormattedText;
			}
			set
			{
				lblTxt.FormattedText = value;
			}
		}

		public View View
		{
			get
			{
				return view.Content;
			}
			set
			{
				// Null empties the holder and removes it from mainGrid. A non-null view is added
				// once, as the top child over the card.
				if (value == null)
				{
					view.Content = null;
					if (mainGrid.Children.Contains(view))
						mainGrid.Children.Remove(view);
				}
				else
				{
					view.Content = value;
					if (!mainGrid.Children.Contains(view))
						mainGrid.Children.Add(view);
				}
			}
		}


		public void Close(System.Action action)
		{
			// Animate returns at once, so the action runs immediately while the 250 ms fade-out is
			// still in progress.
			this.Animate("Close", new Animation(Update, 1, 0), length: 250);
			if(action!=null)
				action();
		}

		public void Show(System.Action callback = null)
		{
			this.callback = callback;
			// This overload animates from 0 to 1, the reverse of Close.
			this.Animate("Show", Update, length: 250);
		}

		private void Update(double d)
		{
			// At 0 the whole control is hidden, so a closed dialog no longer covers the page. For
			// example, at d = 0.5 the backdrop is at 0.25 and the card at 0.45.
			this.IsVisible =  d > 0;
			Device.BeginInvokeOnMainThread(() =>
			{
				back.Opacity = backOpacity * d;
				grid.Opacity = gridOpacity * d;
			});

		}

		#endregion
		private void UpdateLayout()
		{
			// Each branch changes children and paddings only when the toolbar's presence actually
			// changes, so setting the same style again does nothing. Any other enum value falls
			// through to the Message layout.
			switch (dialogStyle)
			{
				case DialogStyle.Message:
				default:
					if (!grid.Children.Contains(btClose))
						grid.Children.Add(btClose);
					Grid.SetColumnSpan(msgContainer, 1);
					if (msgContainer.Children.Contains(toolbar))
					{
						msgContainer.Children.Remove(toolbar);
						grid.Padding = cellPadding;
						txtContainer.Padding = paddingZero;
					}
					break;
				case DialogStyle.Dialog:
					if (grid.Children.Contains(btClose))
						grid.Children.Remove(btClose);
					// Without the close icon, the message stack spans both columns so the toolbar
					// can use the full card width.
					Grid.SetColumnSpan(msgContainer, 2);
					if (!msgContainer.Children.Contains(toolbar))
					{
						msgContainer.Children.Add(toolbar);
						grid.Padding = paddingZero;
						txtContainer.Padding = cellPaddingHalf;
					}
					break;
			}
		}
	}
}
