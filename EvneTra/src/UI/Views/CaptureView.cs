/*
 * Runs the document capture screen: a camera view with document detection and four validators, a
 * message overlay, and a status overlay that toggles automatic capture. UpdateUI builds the
 * content through InitContent, subscribes to camera property changes and starts the camera after a
 * one-second delay. Each change in the detection score goes through CheckTake, which counts
 * consecutive valid frames and, in auto mode, takes the picture once enough frames pass the
 * sharpness and brightness checks. Only one picture is taken until Reset clears the taking flag,
 * and the result is handed to the capture process on the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

using System.ComponentModel;

using CyneZo.Framework;

using EvneTra;
using EvneTra.SystemBase;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;

using CyneZo.Framework.Logging;	
using CyneZo.Framework.Mobile.UI;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Mobile.UI.ImageProcessing.DocumentValidators;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.Services.Message;


namespace EvneTra.UI.Views
{
    internal class CaptureView : SAContentViewBase
    {
        LoggingService logger = LoggingService.Instance;
        /// <summary>
        /// Key used to read the auto-capture flag in the constructor, to save it when toggled and
        /// to broadcast it so listeners can show the mode.
        /// </summary>
        internal static string AutotakeKey = "AutoCaptureMode";

        ImageDocumentCameraView camera;
        ContentView msgContainer;
        Label msg;

        /// <summary>
        /// Holds 0 or 1 and is swapped atomically in OnApply; only Reset puts it back to 0.
        /// </summary>
        int taking = 0;
        bool autotake = true;

        ImageBaseView baseView;

        Capture.CameraStatus status = null;

        ISBKSystemService sys = ServiceRepository.GetService<ISBKSystemService>();

        ISettingService setting;

        public CaptureView() : base()
        {
            setting = ServiceRepository.GetService<ISettingService>();
            HasExitIcon = false;
            IndicatorRequired = true;
            StatusBarStyle = StatusBarStyle.Default;


            msg = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 20
            };

            msgContainer = new ContentView()
            {
                BackgroundColor = Color.Gray.MultiplyAlpha(0.7),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = msg,
                IsVisible = false,
            };


            // Assumes TitleView is a ContentView whose content is an XImage; its tap handlers are
            // replaced by one that goes Back.
            XImage icon = (this.TitleView as ContentView).Content as XImage;
            icon.GestureRecognizers.Clear();
            icon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(Back) });

            // A stored setting overrides the default of true.
            autotake = setting.GetSetting(AutotakeKey, autotake);
        }



        private void InitContent()
        {
            baseView = new ImageBaseView(false);

            camera = new ImageDocumentCameraView()
            {
                UseDocumentDetection = true,
                DetectedDocumentShouldFillRect = false,
                EdgeStrokeWidth = 8,
                DetectedDocumentStrokeColor = Colors.Green,
                DetectedDocumentFillColor = Colors.Blue.MultiplyAlpha(0.3),
                Document = new ImageSheet()
                {
                    SheetType = ImageSheetType.Custom,
                    Format = PictureFormat.Jpeg,
                    JpegQuality = 0.7,
                    CustomResultWidth = 1168,
                },

                MaxValidImages = deviceUtils.Hardware.Camera_MaxValidImagesSuggestion,
                ProcessingMessage = "Verarbeitung...",
            };

            baseView.Setcontent(camera);

            camera.RegisterDocumentValidator(PositionValidator.Default)
                  .RegisterDocumentValidator(RatioValidator.Default)
                  .RegisterDocumentValidator(CosinusValidator.Default)
                  .RegisterDocumentValidator(AreaValidator.Default);

            if (Device.RuntimePlatform == Device.Android)
            {
                // Hardware names with this prefix that report a ratio under 1.4 get a forced 16:9
                // ratio before the preview is sized.
                if (deviceUtils.HardwareName.StartsWith("SM-J51", StringComparison.CurrentCultureIgnoreCase) && deviceUtils.Hardware.CameraAspectRatio < 1.4)
                {
                    deviceUtils.Hardware.CameraAspectRatio = 16.0 / 9.0;
                }

                var contentHeight = LayoutService.ContentHeight;


                // Fits the preview to the screen width, then shrinks it if it is too tall.
                // Example: width 360 at ratio 16/9 asks for 640; with a content height of 600 this
                // becomes 600 high and 337.5 wide.
                camera.WidthRequest = LayoutService.ScreenWidth;
                camera.HeightRequest = camera.WidthRequest * deviceUtils.Hardware.CameraAspectRatio;
                if (camera.HeightRequest > contentHeight)
                {
                    camera.HeightRequest = contentHeight;
                    camera.WidthRequest = camera.HeightRequest / deviceUtils.Hardware.CameraAspectRatio;
                }

                camera.VerticalOptions = LayoutOptions.Center;
                camera.HorizontalOptions = LayoutOptions.Center;
            }

            // Apply runs the capture on a worker task so the tap handler returns at once.
            baseView.Apply = () => { Task.Run(OnApply); };
            baseView.Cancel = Back;

            // Tapping the status overlay flips autotake, saves it and broadcasts it; the bottom
            // margin keeps the overlay above the bottom bar.
            Content = new Grid()
            {
                Children =
                {
                    baseView,
                    msgContainer,
                    new ContentView() {Content = status = new Capture.CameraStatus(camera), GestureRecognizers = {new TapGestureRecognizer() {Command = new Command(()=> { autotake = !autotake ; setting.SaveSetting(AutotakeKey, autotake); MessageCenter.Broadcast(AutotakeKey, autotake);} )}},
                    Margin = new Thickness(0, 0, 0, LayoutService.BottomBarHeight)}
                }
            };
            camera.PropertyChanged += Camera_PropertyChanged;
        }


        public override View TitleView
        {
            get
            {
                return TitleViews.Progress2;
            }
        }

        public override void Back()
        {
            BackToView<Capture.ViewDocType>();
        }

        /// <summary>
        /// Shows the target view on a worker task, then raises the static Cancelled event with a
        /// null sender if it has subscribers.
        /// </summary>
        internal void BackToView<T>() where T : ISAContentView
        {
            Task.Run(() =>
            {
                SAContentPage.Instance.ShowView<T>(null);

                if (Cancelled != null)
                {
                    Cancelled(null, EventArgs.Empty);
                }
            });
        }


        async Task OnApply()
        {
            // Exchange returns the old value, so only the caller that finds 0 takes the picture;
            // any other call does nothing until Reset.
            if (Interlocked.Exchange(ref taking, 1) == 0)
            {
                await camera.TakePicture(false, OnCaptured);
            }
        }

        /// <summary>
        /// Posts to the main thread; the overlay ends visible only for non-blank text, so MSG() or
        /// MSG("") hides it.
        /// </summary>
        void MSG(String str = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!msgContainer.IsVisible)
                {
                    msgContainer.IsVisible = true;
                }

                if (msg.Text == null || !msg.Text.Equals(str))
                {
                    msg.Text = str;
                }

                msgContainer.IsVisible = !string.IsNullOrWhiteSpace(str);
            });
        }

        /// <summary>
        /// True from UpdateUI until eight seconds after the camera starts, holding back brightness
        /// hints while the start hint is shown.
        /// </summary>
        bool startMessage;
        void Camera_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ImageDocumentCameraView.DocumentDetectedScoreProperty.PropertyName)
            {
                CheckTake();
            }
            else if (e.PropertyName == ImageDocumentCameraView.LightnessProperty.PropertyName)
            {
                if (!startMessage)
                {
                    var state = camera.CheckBrightness();

                    if (state == BrightnessState.Dark)
                    {
                        MSG("zu dunkel");
                    }
                    else if (state == BrightnessState.Bright)
                    {
                        MSG("zu hell");
                    }
                    else
                    {
                        MSG("");
                    }
                }
            }
        }

        /// <summary>
        /// A score below MinScore resets the valid-frame count. A score above it adds one, and once
        /// the count reaches MaxValidImages with sharpness above 70% of the hardware suggestion and
        /// brightness OK, auto mode starts OnApply and the finish message stays. Example: with
        /// MaxValidImages 3, the third consecutive frame above MinScore triggers. A score equal to
        /// MinScore neither resets nor counts, and any frame that does not trigger clears the
        /// message.
        /// </summary>
        void CheckTake()
        {
            if (camera.DocumentDetectedScore < camera.MinScore)
            {
                logger.I(this.GetType().Name, "DetectedScore {0} is less than Minvalue {1}, valided count will be reset.", camera.DocumentDetectedScore, camera.MinScore);

                camera.ValidImages = 0;
                MSG();
            }
            else
            {
                MSG(autotake ? LanguageDefinitions.CaptureFinish : LanguageDefinitions.CaptureFinishM);
                if (camera.DocumentDetectedScore > camera.MinScore)
                {
                    if (++camera.ValidImages >= camera.MaxValidImages && camera.Sharpness > deviceUtils.Hardware.CameraDocumentSharpnessSuggestion * 0.7 && camera.CheckBrightness() == BrightnessState.OK)
                    {
                        if (autotake)
                        {
                            Task.Run(OnApply);
                        }
                        return;
                    }
                }
                MSG();
            }
        }



        /// <summary>
        /// Drops the camera and content and clears taking so a later UpdateUI can build fresh
        /// content and capture again.
        /// </summary>
        public void Reset()
        {
            camera.PropertyChanged -= Camera_PropertyChanged;

            if (camera != null)
            {
                camera.Document = null;
            }

            camera = null;
            Content = null;

            taking = 0;
        }

        /// <summary>
        /// Passes a fixed Guid, the camera's document and this view to the instance returned by
        /// Unique.GetInstance.
        /// </summary>
        void OnCaptured()
        {
            Device.BeginInvokeOnMainThread(() => Unique.GetInstance<EvneTra.Capture.CaptureProcess>().OnCaptured(new Guid("164669c3-ce81-4c55-9300-c4ab18a1e985"), camera.Document, this));
        }


        /// <summary>
        /// Each call rebuilds the camera through InitContent and zeroes the frame count; the
        /// broadcast makes the status overlay show the current mode.
        /// </summary>
        public override void UpdateUI(object state)
        {
            InitContent();



            camera.ValidImages = 0;
            startMessage = true;

            MessageCenter.Broadcast(AutotakeKey, autotake);

            try
            {
                if (camera.IsRunning)
                {
                    deviceUtils.CloseIndicator();
                }
                else
                {
                    // The timer returns false, so it fires once; the start callback closes the
                    // busy indicator and shows the centering hint. Exceptions thrown synchronously
                    // in this block are logged under "CapturePage".
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        camera.Start(()=>
                                     {
                            deviceUtils.CloseIndicator();
                            CloseMsg();
                        }
                                    );

                        return false;
                    });
                }
                
            }
            catch (Exception e)
            {
                logger.E("CapturePage",e);
            }
        }

        /// <summary>
        /// After eight seconds the hint clears and startMessage ends, so brightness hints can
        /// appear.
        /// </summary>
        void CloseMsg()
        {
            MSG(LanguageDefinitions.CaptureCenter);

            Device.StartTimer(TimeSpan.FromSeconds(8), () =>
                      {
                MSG("");
                startMessage = false;
                return false;
            });
        }


        /// <summary>
        /// Raised by BackToView after the view is left.
        /// </summary>
        internal static global::System.EventHandler Cancelled;
	}

}
