/*
 * Shows archived documents in a list that can be filtered by document type. A drop-down picker
 * sits on a green bar above the list. The constructor fills a shared type-to-name map from a
 * comma-separated language string, but only when the map is empty. It then loads the picker from
 * that map and connects both picker selection and the archive service's ListChanged event to
 * UpdateList. UpdateList refreshes only while this view is the page's current view, so UpdateUI
 * runs it again once the view is shown.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Extensions;
using CyneZo.Framework.Utils;
using System.Collections.Generic;
using System.Linq;
using EvneTra.Archive;
using EvneTra.Capture;
using EvneTra.SystemBase;
using EvneTra.UI.Controls;
using Xamarin.Forms;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Archive
{
	internal class ArchiveView : SAContentViewBase
	{
		protected IArchiveService ars;
		protected DropDownView docType;
		protected ListView list;
		protected string currentType = "Alle";
		/// <summary>
		/// Static and shared by every instance. The name at position i in the language string is
		/// stored under (DocumentType)i, so the string's order must follow the enum's order.
		/// </summary>
		internal static BiDictionary<DocumentType, string> DocTypeMap = new BiDictionary<DocumentType, string>();
		private XImage icon;
		private bool isOutbox;
		private StackLayout pickup;
		/// <summary>
		/// Records whether the icon is at its open angle of 0 degrees, so repeated open or close
		/// notifications do not restart the turn.
		/// </summary>
		private bool rotated;

		public ArchiveView() : this(false) { }

		public ArchiveView(bool isOut = false)
        {
            isOutbox = isOut;
			ars = ServiceRepository.GetService<IArchiveService>();
			docType = new DropDownView { BackgroundColor = Colors.Green, HorizontalOptions = LayoutOptions.FillAndExpand };
			// Filled only while empty, because the map is static and a second view would otherwise
			// add the same keys again.
			if (DocTypeMap.Count == 0)
			{
				var map = LanguageDefinitions.DocTypMap.Split(',');
				for (int i = 0; i < map.Length; i++) DocTypeMap.Add((DocumentType)i, map[i].Trim());
			}
			DocTypeMap.Values.ForEach(x => docType.Items.Add(x));
			currentType = docType.Items[0];

			icon = new XImage
			{
				Source = Styles.Icon_Left,
				WidthRequest = LayoutService.ARCHIVEVIEW_IMAGE_WIDTH,
				HeightRequest = LayoutService.ARCHIVEVIEW_IMAGE_HEIGHT,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// Starts the icon at -90 degrees, the closed angle that PickerStateChange returns it
			// to.
			icon.RotateTo(-90, 250);
			pickup = new StackLayout
			{
				Children =
				{
					docType,
					new ContentView
					{
						Content = icon,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						GestureRecognizers = { new TapGestureRecognizer { Command = new Command(docType.OnClick) } },
						WidthRequest = LayoutService.ARCHIVEVIEW_IMAGE_CONTAINER_WIDTH
					}
				},
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				BackgroundColor = Colors.Green,
                Padding = new Thickness(LayoutService.ARCHIVEVIEW_STACKLAYOUT_THICKNESS_HEIGHT,0)
			};


			docType.SelectedIndexChanged += (s, e) => { UpdateList(docType.Items[docType.SelectedIndex]); };
			docType.OpenStateChanged += PickerStateChange;

			list = new ListView
			{
				BackgroundColor = Color.Transparent,

				ItemTemplate = new DataTemplate(() => new ViewCell { View = new ArchiveItem(isOutbox) }),
				HasUnevenRows = true
			};


			var grid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(LayoutService.ARCHIVEVIEW_GRID_ROW_HEIGHT)},
					new RowDefinition {Height = new GridLength(1.0, GridUnitType.Star)}
				},
                RowSpacing = LayoutService.ARCHIVEVIEW_GRID_ROW,
				ColumnSpacing = LayoutService.ARCHIVEVIEW_GRID_COLUMN
			};
			grid.AddControl(pickup, 0, 0);
			grid.AddControl(list, 1, 0);

			// Service changes reload the type last shown, which UpdateList keeps in currentType.
			ars.ListChanged += (sender, e) => { UpdateList(currentType); };

			// Any refresh this setting triggers is skipped by UpdateList until the view becomes
			// current.
			docType.SelectedIndex = 0;
			Content = grid;
		}

		public override void Back()
		{
			SAContentPage.Instance.ShowView<ViewMenu>();
		}

		internal virtual void UpdateList(string typeName)
		{
			// When the view is hidden, nothing happens, including refreshes from ListChanged.
			if (typeName != null && SAContentPage.Instance.CurrentView == this)
			{
				currentType = typeName;
				// For example, the name for DocumentType.Alle maps back to Alle and shows the
				// whole DocumentList. Any other name filters the list by its type. Items are
				// ordered newest SentAt first.
				DocumentType type = DocTypeMap.GetKey(typeName.ToString());
				var list = type == DocumentType.Alle ? ars.DocumentList : ars.DocumentList.Where(x => x.DocType == type);
				this.list.ItemsSource = null;
				this.list.ItemsSource = list.OrderByDescending(x => x.SentAt);
			}
		}

		private async void PickerStateChange(object sender, global::System.EventArgs e)
		{
			// The picker passes its open state as the sender, so this cast depends on that
			// convention.
			var isOpen = (bool)sender;
			if (isOpen && !rotated)
			{
				await icon.RotateTo(0, 250);
				rotated = true;
			}
			else if (!isOpen && rotated)
			{

				await icon.RotateTo(-90, 250);
				rotated = false;
			}
		}

		/// <summary>
		/// Actions are refused while the type picker has focus.
		/// </summary>
		public override bool CanPerformAction { get { return !docType.IsFocused; } }

		public override View TitleView
		{
			get
			{
				return !isOutbox ? TitleViews.SentTitle : TitleViews.OutboxTitle;
			}
		}

		public override void UpdateUI(object state)
		{
			// Refreshes using the picker's current selection. A non-null state is also shown as a
			// message.
			UpdateList(docType.Items[docType.SelectedIndex]);
			if (state != null)
			{
				SAContentPage.Instance.ShowMessage(state.ToString(), "");
			}
		}
	}
}
