/*
 * Shows a single document image with zoom, with Remove and Back buttons beneath it. UpdateUI
 * supplies an object array holding the image bytes and the ArchiveItem they belong to. It stores
 * that item in parent, which the title, Back and Remove then rely on. Back and Remove return to
 * OutboxView or to ArchiveView depending on the item's IsOutbox flag. On iOS the image is wrapped
 * in a ZoomContainer; on other platforms a ZoomImage handles zoom, scrolling and double-tap
 * itself.
 */
using System;
using System.IO;
using CyneZo.Framework.Mobile.Extensions;
using CyneZo.Framework.Mobile.iOS.UI.Controls;
using CyneZo.Framework.Utils;
using EvneTra.Archive;
using EvneTra.Capture;
using EvneTra.SystemBase;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;
using Xamarin.Forms;
using XFExtensions.Controls.Abstractions;
using CyneZo.Framework.Mobile.UI;
using Aspect = Xamarin.Forms.Aspect;

namespace EvneTra.UI.Views.Archive
{
	internal class DocView : SAContentViewBase
	{
		private Image iv;
		private ArchiveItem parent;

		public DocView()
		{
			BackgroundColor = Color.Transparent;
			var mainGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(LayoutService.DOCVIEW_GRID_ROW_HEIGHT_1)}
				},
                Padding = new Thickness(LayoutService.DOCVIEW_GRID_PADDING_HORIZ),
				RowSpacing = 0
			};
            // Both branches assign iv, so UpdateUI can set the image source whichever platform
            // runs.
            if (Device.RuntimePlatform=="iOS")
            {
                mainGrid.AddControl(new ZoomContainer
                {
                    Content = iv = new Image(),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
            }
			else
			{
				mainGrid.AddControl(iv = new ZoomImage
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Aspect = Aspect.AspectFit,
					ZoomEnabled = true,
					ScrollEnabled = true,
					DoubleTapToZoomEnabled = true
				});
			}
			// Remove is given proportional position (1, 0.5), which puts it at the right edge,
			// vertically centred. Back is given absolute coordinates with x at 0.
			var buttons = new AbsoluteLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					{ new Button
					{
						Style = Styles.ButtonGreen,
						Text = LanguageDefinitions.ButtonRemove.ToUpper(),
                        FontSize = LayoutService.FONT_SIZE_16,
						BackgroundColor = Colors.Red,
						Command = new Command(Remove),
                        HeightRequest = LayoutService.DOCVIEW_BTBACK_HEIGHT,
                        WidthRequest = LayoutService.DOCVIEW_BTBACK_WIDTH
					},
					new Rectangle(1, 0.5, LayoutService.DOCVIEW_BTBACK_WIDTH, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional },
					{ new Button
					{
						Style = Styles.ButtonGreen,
						Text = LanguageDefinitions.ButtonBack.ToUpper(),
                        FontSize = LayoutService.FONT_SIZE_16,
						Command = new Command(Back),
                        HeightRequest = LayoutService.DOCVIEW_BTBACK_HEIGHT,
                        WidthRequest = LayoutService.DOCVIEW_BTBACK_WIDTH
					},
					new Rectangle(0, 0.5, LayoutService.DOCVIEW_BTBACK_WIDTH, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.None }
				}
			};
			// The buttons take the second grid row, whose height is fixed. The image fills the
			// star-sized first row.
			mainGrid.AddControl(buttons, 1, 0, 1, 1);
			Content = mainGrid;
		}

		public override void Back()
		{
            GC.Collect();
            // Returns to the list the shown item came from; this reads parent, which UpdateUI
            // sets.
            if (parent.IsOutbox)
                SAContentPage.Instance.ShowView<OutboxView>();
            else
                SAContentPage.Instance.ShowView<ArchiveView>();
		}

		public void Remove()
		{
            GC.Collect();
            // Nothing happens if UpdateUI has not yet supplied an item. Otherwise the item's
            // delete handling runs before the view switches back to the matching list.
            if (parent != null)
            {
                parent.OnDelete();
                if (parent.IsOutbox)
                    SAContentPage.Instance.ShowView<OutboxView>();
                else
                    SAContentPage.Instance.ShowView<ArchiveView>();
            }
		}

		public override View TitleView
		{
			get
			{
                // Until an item is known, the sent title is shown.
                return parent != null && parent.IsOutbox ? TitleViews.OutboxTitle : TitleViews.SentTitle;
            }
		}

		public override void UpdateUI(object state)
		{
			if (state != null)
			{
				// Index 0 holds the image bytes and index 1 the ArchiveItem. The stream factory
				// builds a new MemoryStream over the same bytes each time it is invoked.
				var states = state as object[];
				iv.Source = ImageSource.FromStream(() => new MemoryStream((byte[])states[0]));
				parent = (ArchiveItem)states[1];
				// The title depends on parent's IsOutbox, so it is refreshed after parent changes.
				SAContentPage.Instance.UpdateTitleView();
			}
		}


	}
}
