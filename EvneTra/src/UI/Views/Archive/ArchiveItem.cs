/*
 * Shows one archived or outbox Document as a list row with a thumbnail, a type label and a date
 * label, plus a delete strip layered on top that starts hidden. OnBindingContextChanged fills the
 * row from its BindingContext, using the label and image fields that CreateContent sets up in the
 * constructor. OnSwipe slides the content left and fades the strip in, and Reset reverses both
 * using the rectangles that OnSwipe cached. Tapping the row opens the document image, and tapping
 * the strip removes the bound Document through the archive service.
 */
using System;

using Xamarin.Forms;
using CyneZo.Framework;

using EvneTra.Archive;
using EvneTra.SystemBase;
using EvneTra.UI.Controls;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.UI;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Archive
{
    public class ArchiveItem : ContentView
    {
        /// <summary>
        /// Picks the date shown: the capture time for outbox rows, the sent time otherwise.
        /// </summary>
        internal bool IsOutbox;

        /// <summary>
        /// One value sizes both the delete column and the distance the content slides on swipe.
        /// </summary>
        private static double toolWidth = LayoutService.ARCHIVEITEM_TOOLWIDTH;

        IArchiveService ars;
        Label type;
        Label date;
        XImage image;
        View content;
        double itemHeight;
        ContentView lbDelete;
        Grid toolbar;
        /// <summary>
        /// Both stay Rectangle.Zero until the first OnSwipe caches the content bounds and the
        /// shifted target; later swipes and Reset reuse these cached values.
        /// </summary>
        Rectangle org = Rectangle.Zero;
        Rectangle trg = Rectangle.Zero;
        /// <summary>
        /// Lets Reset animate back only when the row is actually swiped out.
        /// </summary>
        public bool IsSwiped;

        LoggingService logger;

        public ArchiveItem(bool isOutbox = false)
        {
            itemHeight = LayoutService.ARCHIVEITEM_ITEMHEIGHT;
            logger = LoggingService.Instance;

            ars = ServiceRepository.GetService<IArchiveService>();
            IsOutbox = isOutbox;

            lbDelete = new ContentView()
            {
                Content = new StackLayout
                {
                    Children = { 
                        new XImage { Source = Styles.Icon_ItemDelete ,HeightRequest=LayoutService.ARCHIVEITEM_IMAGE_HEIGHT},
                        new Label { Style = Styles.LabelContent, Text=LanguageDefinitions.ButtonRemove.ToUpper(), HorizontalTextAlignment=TextAlignment.Center,FontSize=LayoutService.FONT_SIZE_10}
                    },
                    Padding = new Thickness(LayoutService.ARCHIVEITEM_STACKLAYOUT_PADDING),
                    Spacing = LayoutService.ARCHIVEITEM_STACKLAYOUT_SPACING,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                },
                Padding = new Thickness(LayoutService.ARCHIVEITEM_CONTENTVIEW_PADDING),

                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.Red,
                WidthRequest = toolWidth,
            };

            Grid.SetColumn(lbDelete, 1);

            // A star column leaves the content uncovered, and a fixed toolWidth column on the
            // right holds the delete strip; the single row matches the item height.
            toolbar = new Grid()
            {
                RowDefinitions = 
                {
                    new RowDefinition { Height = itemHeight }
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition { Width= new GridLength(toolWidth, GridUnitType.Absolute)},
                },

                Children = 
                {
                    lbDelete,
                },

                ColumnSpacing = LayoutService.ARCHIVEITEM_GRID_COLUMNSPACING,
                RowSpacing = LayoutService.ARCHIVEITEM_GRID_ROWSPACING,
                Padding = new Thickness(LayoutService.ARCHIVEITEM_GRID_PADDING)
            };

            content = CreateContent();

            // toolbar is added after content so it draws above it; it stays transparent until
            // OnSwipe fades it in.
            Content = new Grid()
            {
                Children =
                {
                    content,toolbar
                }
            };

            HeightRequest = itemHeight;

            // Tap handlers are registered only inside the first action given to
            // DeviceHardware.OnPlatform; the other three arguments are null.
            DeviceHardware.OnPlatform(() =>
            {
                                      GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(OpenDocument) });
                                      lbDelete.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(OnDelete) });
            }, null, null, null);

            toolbar.Opacity = 0;
        }

        /// <summary>
        /// Fetches the service again if the field is null; a BindingContext that is not a Document
        /// reaches Remove as null through the as cast.
        /// </summary>
        public virtual void OnDelete()
        {
            if (ars == null)
            {
                ars = ServiceRepository.GetService<IArchiveService>();
            }

            ars.Remove(BindingContext as Document);
        }

        /// <summary>
        /// Example: content at X 0 with a tool width of 80 gives a target at X -80, reached over
        /// 100 ms while the toolbar fades in.
        /// </summary>
        public void OnSwipe()
        {
            if (org == Rectangle.Zero)
            {
                org = content.Bounds;
                trg = content.Bounds;
                trg.X -= toolWidth;
            }

            content.LayoutTo(trg, 100);
            toolbar.FadeTo(1, 100);
            IsSwiped = true;
        }


        /// <summary>
        /// FillData runs before the image is read; DocView opens with the image bytes and this row
        /// only when both the image and its data are present.
        /// </summary>
        public void OpenDocument()
        {
            if (BindingContext != null)
            {
                var d = (Document)BindingContext;
                ars.FillData(d);

                if (d.Image != null && d.Image.ImageData != null)
                {
                    SAContentPage.Instance.ShowView<DocView>(new object[] { d.Image.ImageData, this });
                }
            }
        }

        /// <summary>
        /// The signature fits EventHandler so it can be hooked to events.
        /// </summary>
        public void Reset(object sender = null, EventArgs e = null)
        {
            if (IsSwiped)
            {
                toolbar.FadeTo(0, 100);
                content.LayoutTo(org, 100);
                IsSwiped = false;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                var d = (Document)BindingContext;

                // type, date and image were created by CreateContent in the constructor; the cast
                // throws if the context is not a Document.
                type.Text = ArchiveView.DocTypeMap[d.DocType];

                date.Text = IsOutbox ? String.Format(LanguageDefinitions.OutboxItemFormatString, d.CapturedAt) : String.Format(LanguageDefinitions.ArchiveItemFormatString, d.SentAt);

                // Without a thumbnail the generic icon is shown; otherwise the bytes go to
                // SourceData, and any exception is logged under the class name so binding
                // continues.
                if (d.Thumbnail == null)
                {
                    image.Source = Styles.IconTh;
                }
                else
                {
                    try
                    {
                        image.SourceData = d.Thumbnail;
                        image.Source = string.Empty;
                    }
                    catch (Exception e)
                    {
                        logger.E(this.GetType().Name, e);
                    }
                }
            }
        }


        /// <summary>
        /// Column 0 is a fixed 70-wide thumbnail spanning both rows, and column 1 takes the rest of
        /// the screen width. Two equal rows put the type label at the bottom of the upper half and
        /// the date at the top of the lower half, so the texts meet in the middle.
        /// </summary>
        View CreateContent()
        {
            type = new Label
            {
                Style = Styles.LabelContent,
                TextColor = Colors.Blue,
                FontSize = LayoutService.FONT_SIZE_16,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.End
            };


            date = new Label
            {
                Style = Styles.LabelContent,
                TextColor = Colors.Blue,
                FontSize = LayoutService.CREATECONTENT_DATE_FONT_SIZE,
                VerticalTextAlignment = TextAlignment.Start,
            };


            image = new XImage
            {
                WidthRequest = LayoutService.CREATECONTENT_IMAGE_WIDTHREQUEST,
            };


            Grid.SetRow(date, 1);
            Grid.SetColumn(type, 1);
            Grid.SetColumn(date, 1);
            Grid.SetRowSpan(image, 2);


            return new Grid
            {
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = 70},
                    new ColumnDefinition { Width = LayoutService.ScreenWidth-70},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                Children = 
                {
                    image,
                    type,
                    date,
                },
                RowSpacing = 2,
                Padding = new Thickness(LayoutService.CREATECONTENT_GRID_PADDING)
            };

        }

    }
}
