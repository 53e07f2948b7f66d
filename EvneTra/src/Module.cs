using CyneZo.Framework;
using CyneZo.Framework.Data;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Resource;
using EvneTra.Archive;
using EvneTra.NOVOService;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;
using EvneTra.User;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace EvneTra
{
  public class Module : Application
  {
    public static event EventHandler TimerProcessing;

    public static bool CanTimer = false;
    private static bool IsTimerStarted = false;
    private static bool TimerIdle = true;
    public static readonly Module Instance = new Module();
    private LoggingService logger = LoggingService.Instance;

    /// <summary>
    /// This runs once, when the static Instance field is initialized. It turns the timer on and
    /// subscribes to status changes before Init is ever called.
    /// </summary>
    private Module()
    {
      CanTimer = true;
      StatusService.StatusChanged += StatusService_StatusChanged;
      StartTimer();
    }

    /// <summary>
    /// The services must be registered before the GetService calls below can resolve them. The
    /// progress values rise from 0.3 to 1, and the final 1 is reported only after the language
    /// table is loaded.
    /// </summary>
    public void Init(ICompletedCallback callback)
    {
      ServiceRepository.Register<INovoService, NovoService>();
      ServiceRepository.Register<IUserService, UserService>();
      ServiceRepository.Register<IArchiveService, ArchiveService>();

      var settings = ServiceRepository.GetService<ISettingService>();
      logger.D("Module", "Init {0}", settings);
      callback.Update("Einstellungen", 0.3f);
      var novo = ServiceRepository.GetService<INovoService>();
      logger.D("Module", "Init {0}", novo);
      callback.Update("Netzwerk", 0.4f);
      var user = ServiceRepository.GetService<IUserService>();
      logger.D("Module", "Init {0}", user);
      callback.Update("Benutzer", 0.7f);
      var archive = ServiceRepository.GetService<IArchiveService>();
      logger.D("Module", "Init {0}", archive);
      callback.Update("Archive", 0.9f);

      // The resource table is loaded from the embedded file so that the LanguageDefinitions texts
      // are filled in. TitleViews reads those texts when it first builds a view, so titles created
      // before this point keep whatever text was current then.
      var resource = Unique.GetInstance<ResourceManager>(false);
      using var stream = ServiceRepository.GetService<ISBKSystemService>().LoadEmbeddedResource("EvneTra.Resources.EvneTra.nvl", typeof(LanguageDefinitions));
      var table = XmlSerializerUtils.FromXml<NDataTable>(stream);
      resource.Init(table);
      // The language saved by the About screen's setup (debug builds) applies from the next start on.
      var language = settings.GetSetting<string>("Language", null);
      if (language != null)
        resource.CurrentCulture = new System.Globalization.CultureInfo(language);

      callback.Update("UI", 1);
    }

    /// <summary>
    /// Runs on every five-second tick. TimerIdle keeps a tick from starting TimerProcessing while
    /// the previous run has not yet reset the flag, so handlers are not re-entered.
    /// </summary>
    private static bool OnTimer()
    {
      if (TimerIdle)
      {
        TimerIdle = false;
        // Handlers get a null sender because the event is static.
        TimerProcessing?.Invoke(null, EventArgs.Empty);
        TimerIdle = true;
      }

      // Returning false makes Device.StartTimer stop this timer. Clearing IsTimerStarted at the
      // same moment lets StartTimer create a new timer later. Without this reset, the app could
      // never restart the timer after a pause.
      IsTimerStarted = CanTimer;
      return CanTimer;
    }

    /// <summary>
    /// The IsTimerStarted guard keeps at most one Device timer alive. Suppose the app is paused and
    /// then resumed before the next tick. CanTimer is true again, so the old timer keeps running
    /// and no second timer is added.
    /// </summary>
    private static void StartTimer()
    {
      if (!IsTimerStarted)
      {
        Device.StartTimer(new System.TimeSpan(0, 0, 5), OnTimer);
        IsTimerStarted = true;
      }
    }

    private void StatusService_StatusChanged(object sender, StatusService.StatusEventArgs e)
    {
      // Only AppStart, Reactivate and Resume keep the timer going. Any other state clears
      // CanTimer, and the timer ends at its next tick, up to five seconds later, after firing once
      // more.
      CanTimer = e.State == SystemState.AppStart || e.State == SystemState.Reactivate || e.State == SystemState.Resume;
      if (CanTimer)
        StartTimer();
    }
  }

  internal static class TitleViews
  {
    internal static View AboutTitle
    {
      get { return GetView("AboutTitle", CreateAboutTitle); }
    }

    internal static View AppTitle
    {
      get { return GetView("AppTitle", CreateAppTitle); }
    }

    internal static View EmptyTitle
    {
      get { return GetView("EmptyTitle", CreateEmptyTitle); }
    }

    internal static View InfoTitle
    {
      get { return GetView("InfoTitle", CreateInfoTitle); }
    }

    internal static View OutboxTitle
    {
      get { return GetView("OutboxTitle", CreateOutboxTitle); }
    }

    internal static View ProfileTitle
    {
      get { return GetView("ProfileTitle", CreateProfileTitle); }
    }

    internal static View Progress1
    {
      get { return GetView("Progress1", CreateProgress1Title); }
    }

    internal static View Progress2
    {
      get { return GetView("Progress2", CreateProgress2Title); }
    }

    internal static View Progress3
    {
      get { return GetView("Progress3", CreateProgress3Title); }
    }

    internal static View SentTitle
    {
      get { return GetView("SentTitle", CreateSentTitle); }
    }

    /// <summary>
    /// The keys are the names passed to GetView. Each name maps to exactly one factory.
    /// </summary>
    internal static Dictionary<string, View> views = new Dictionary<string, View>();

    private static View CreateAboutTitle()
    {
      var stackLayout = new StackLayout()
      {
        BackgroundColor = Colors.Blue,
        VerticalOptions = LayoutOptions.Center,
        Orientation = StackOrientation.Horizontal,
        Padding = new Thickness(LayoutService.TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_PADDING_H,
                                LayoutService.TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_PADDING_V),
        Spacing = LayoutService.TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_SPACING,
      };

      stackLayout.Children.Add(new XImage()
      {
        Source = Styles.Icon_About,
        HeightRequest = LayoutService.TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_HEIGHT,
      });

      // The label is wrapped in an end-aligned ContentView so the text sits on the bottom edge
      // next to the icon.
      stackLayout.Children.Add(new ContentView()
      {
        Content = new Label()
        {
          Text = LanguageDefinitions.ButtonAbout.ToUpper(),
          Style = Styles.LabelContent,
          FontSize = LayoutService.FONT_SIZE_12,
          VerticalTextAlignment = TextAlignment.End
        },
        VerticalOptions = LayoutOptions.End
      });

      // HorizontalOptions is set after the children are added. It centers the whole icon-and-text
      // group in the header.
      stackLayout.HorizontalOptions = LayoutOptions.Center;
      return stackLayout;
    }

    private static View CreateAppTitle()
    {
      var stackLayout = new StackLayout()
      {
        BackgroundColor = Colors.Blue,
        HorizontalOptions = LayoutOptions.Center,
        Padding = new Thickness(LayoutService.TITLEVIEWS_CREATEAPPTITLE_PADDING),
        Spacing = LayoutService.TITLEVIEWS_CREATEAPPTITLE_SPACING,
      };

      stackLayout.Children.Add(new Label()
      {
        Text = LanguageDefinitions.AppTitle,
        Style = Styles.LabelAppTitle,
        FontSize = LayoutService.FONT_SIZE_18,
      });

      stackLayout.Children.Add(new Label()
      {
        Text = LanguageDefinitions.AppTitleSubTitle,
        Style = Styles.LabelAppTitleSubTitle,
        FontSize = LayoutService.FONT_SIZE_10,
      });
      return stackLayout;
    }

    /// <summary>
    /// This is a transparent placeholder with a fixed width. It keeps header columns in place when
    /// a screen has no title.
    /// </summary>
    private static View CreateEmptyTitle()
    {
      return new ContentView()
      {
        BackgroundColor = Color.Transparent,
        Padding = new Thickness(LayoutService.CREATEEMPTYTITLE_PADDING),
        WidthRequest = LayoutService.CREATEEMPTYTITLE_WIDTHREQUEST
      };
    }

    private static View CreateInfoTitle()
    {
      var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
      stackLayout.HorizontalOptions = LayoutOptions.Center;
      stackLayout.BackgroundColor = Colors.Blue;
      stackLayout.Padding = new Thickness(LayoutService.CREATEINFOTITLE_STACKPANEL_PADDING);
      stackLayout.Spacing = LayoutService.CREATEINFOTITLE_STACKPANEL_SPACING;

      stackLayout.Children.Add(new XImage()
      {
        Source = Styles.Icon_About
      });

      // Text from resource
      stackLayout.Children.Add(new Label()
      {
        Text = LanguageDefinitions.ButtonAbout.ToUpper(),
        Style = Styles.LabelContent,
        FontSize = LayoutService.FONT_SIZE_12
      });

      // The fixed width is set after the children are added and limits the whole header, including
      // its padding.
      stackLayout.WidthRequest = LayoutService.CREATEINFOTITLE_STACKPANEL_WIDTH;
      return stackLayout;
    }

    private static View CreateOutboxTitle()
    {
      var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
      stackLayout.HorizontalOptions = LayoutOptions.End;
      stackLayout.BackgroundColor = Colors.Blue;
      stackLayout.Padding = new Thickness(LayoutService.CREATEOUTBOXTITLE_STACKPANEL_PADDING);
      stackLayout.Spacing = LayoutService.CREATEOUTBOXTITLE_STACKPANEL_SPACING;

      stackLayout.Children.Add(new XImage()
      {
        Source = Styles.Icon_Outbox_Small,
        HeightRequest = LayoutService.TITLEVIEWS_ICON_HEIGHT,
      });

      stackLayout.Children.Add(new Label()
      {
        Text = LanguageDefinitions.ButtonOutbox.Replace("-", string.Empty).ToUpper(),
        Style = Styles.LabelContent,
        VerticalTextAlignment = TextAlignment.Center,
        FontSize = LayoutService.FONT_SIZE_12
      });
      return stackLayout;
    }

    private static View CreateProfileTitle()
    {
      var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
      stackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
      stackLayout.Padding = new Thickness(LayoutService.TITLEVIEWS_CREATEPROFILETITLE_STACKLAYOUT_PADDING);
      stackLayout.BackgroundColor = Colors.Blue;
      stackLayout.Spacing = LayoutService.TITLEVIEWS_CREATEPROFILETITLE_STACKLAYOUT_SPACING;

      stackLayout.Children.Add(new XImage()
      {
        Source = Styles.Icon_Profile_Small,
        HeightRequest = LayoutService.TITLEVIEWS_ICON_HEIGHT,
      });

      stackLayout.Children.Add(new Label()
      {
        Text = LanguageDefinitions.ButtonProfile.ToUpper(),
        Style = Styles.LabelContent,
        FontSize = LayoutService.FONT_SIZE_12,
        VerticalTextAlignment = TextAlignment.Center
      });
      return stackLayout;
    }

    /// <summary>
    /// The three progress headers differ only in the icon passed in.
    /// </summary>
    private static View CreateProgress1Title()
    {
      return CreateProgressTitle(Styles.Icon_Progress_4_1);
    }

    private static View CreateProgress2Title()
    {
      return CreateProgressTitle(Styles.Icon_Progress_4_2);
    }

    private static View CreateProgress3Title()
    {
      return CreateProgressTitle(Styles.Icon_Progress_4_3);
    }

    /// <summary>
    /// The width is the screen width minus the first and third header columns. For example, 360 -
    /// 60 - 60 = 240, which leaves the icon right-aligned in the middle column.
    /// </summary>
    private static View CreateProgressTitle(string src)
    {
      return new ContentView
      {
        HorizontalOptions = LayoutOptions.EndAndExpand,
        Padding = new Thickness(LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_PADDING_1,
                                LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_PADDING_2),
        BackgroundColor = Color.Transparent,
        Content = new XImage()
        {
          Source = src,
          HeightRequest = LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT,
          HorizontalOptions = LayoutOptions.End
        },
        WidthRequest = LayoutService.ScreenWidth
                               - LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_1
                               - LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_3,
      };
    }

    private static View CreateSentTitle()
    {
      var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
      stackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
      stackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
      stackLayout.BackgroundColor = Colors.Blue;
      stackLayout.Padding = new Thickness(LayoutService.TITLEVIEWS_CREATESENTTITLE_PADDING);
      stackLayout.Spacing = LayoutService.TITLEVIEWS_CREATESENTTITLE_SPACING;

      stackLayout.Children.Add(new XImage()
      {
        Source = Styles.Icon_SentDoc_Small,
        HeightRequest = LayoutService.TITLEVIEWS_CREATESENTTITLE_IMAGE_HEIGHT,
      });

      stackLayout.Children.Add(new Label()
      {
        Text = LanguageDefinitions.ButtonSent.ToUpper(),
        Style = Styles.LabelContent,
        VerticalTextAlignment = TextAlignment.Center,
        FontSize = LayoutService.FONT_SIZE_12
      });
      return stackLayout;
    }

    /// <summary>
    /// Each view is built once per name and cached for the process lifetime. Later calls return the
    /// same instance, so changes made to a returned view show up wherever it is used. The factory
    /// runs inside the lock, so two threads cannot build the same name twice.
    /// </summary>
    private static View GetView(string name, Func<View> action)
    {
      View view;

      lock (views)
      {
        if (!views.TryGetValue(name, out view))
        {
          view = action();
          views.Add(name, view);
        }
      }

      return view;
    }
  }
}
