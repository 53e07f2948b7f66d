using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.UI.ImageProcessing.DocumentValidators;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.UI.ImageProcessing
{
    /// <summary>
    /// The native camera control behind an ImageDocumentCameraView.
    /// </summary>
    public interface ICameraDevice
    {
        void Start(Action callback = null);
        Task TakePicture(bool useAlbum, Action onCaptured);
    }

    /// <summary>
    /// Landmarks of a face, as fractions of the preview.
    /// </summary>
    public class Face
    {
        public Point LeftEye { get; set; }
        public Point RightEye { get; set; }
        public Point Mouth { get; set; }
    }

    public abstract class CameraParameter
    {
        protected CameraParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public event EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A camera setting chosen from the values the camera offers.
    /// </summary>
    public class ListCameraParameter : CameraParameter
    {
        private string value;

        public ListCameraParameter(string name, IList<string> values, string current) : base(name)
        {
            value = current;
        }

        public string Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                OnValueChanged();
            }
        }
    }

    /// <summary>
    /// Shared side of the document camera: options for the native control, the values its
    /// detection reports, and the calls handed on to the native control (Camera).
    /// </summary>
    public class ImageDocumentCameraView : View
    {
        const double DarkLuminosity = 25;
        const double BrightLuminosity = 90;

        public static readonly BindableProperty DocumentDetectedScoreProperty =
            BindableProperty.Create(nameof(DocumentDetectedScore), typeof(double), typeof(ImageDocumentCameraView), 0d);

        public static readonly BindableProperty LightnessProperty =
            BindableProperty.Create(nameof(Lightness), typeof(double), typeof(ImageDocumentCameraView), 0d);

        private readonly List<IDocumentValidator> validators = new List<IDocumentValidator>();

        /// <summary>
        /// Set by the renderer once the native control exists.
        /// </summary>
        public ICameraDevice Camera { get; private set; }

        /// <summary>
        /// Each detection reports its score, equal or not, so listeners can count the frames.
        /// </summary>
        public double DocumentDetectedScore
        {
            get { return (double)GetValue(DocumentDetectedScoreProperty); }
            set
            {
                if (DocumentDetectedScore == value)
                    OnPropertyChanged(nameof(DocumentDetectedScore));
                else
                    SetValue(DocumentDetectedScoreProperty, value);
            }
        }

        /// <summary>
        /// Ambient light from the light sensor.
        /// </summary>
        public double Lightness
        {
            get { return (double)GetValue(LightnessProperty); }
            set { SetValue(LightnessProperty, value); }
        }

        public double Sharpness { get; set; }
        /// <summary>
        /// Brightness of the last preview frame, 0 (black) to 100 (white).
        /// </summary>
        public double Luminosity { get; set; }
        public double MinScore { get; set; } = 0.7;
        public int ValidImages { get; set; }
        public int MaxValidImages { get; set; } = 3;
        public ImageSheet Document { get; set; }
        public bool IsRunning { get; set; }
        public string ProcessingMessage { get; set; }
        public List<CameraParameter> CameraParameters { get; } = new List<CameraParameter>();

        public bool UseDocumentDetection { get; set; } = true;
        public bool UseFaceDetection { get; set; }
        public bool UseFrontCamera { get; set; }
        public bool? FaceDetectionSupported { get; set; }
        public int FaceCadidateCount { get; set; } = 1;
        /// <summary>
        /// How long the last corners stand in for frames in which no document is found.
        /// </summary>
        public TimeSpan DetectionDelay { get; set; } = TimeSpan.FromMilliseconds(500);

        public bool DetectedDocumentShouldFillRect { get; set; }
        public float EdgeStrokeWidth { get; set; } = 4;
        public Color DetectedDocumentStrokeColor { get; set; } = Color.Green;
        public Color DetectedDocumentFillColor { get; set; } = Color.Green.MultiplyAlpha(0.3);

        public void Start(Action callback)
        {
            Camera.Start(callback);
        }

        public Task TakePicture(bool useAlbum, Action onCaptured)
        {
            return Camera.TakePicture(useAlbum, onCaptured);
        }

        public BrightnessState CheckBrightness()
        {
            if (Luminosity < DarkLuminosity)
                return BrightnessState.Dark;
            return Luminosity > BrightLuminosity ? BrightnessState.Bright : BrightnessState.OK;
        }

        public ImageDocumentCameraView RegisterDocumentValidator(IDocumentValidator validator)
        {
            validators.Add(validator);
            return this;
        }

        public void FireFailed(FailType type, Exception ex)
        {
            LoggingService.Instance.E(GetType().Name, "{0}: {1}", type, ex);
        }

        /// <summary>
        /// Item1 keeps the pooled preview pictures, Item2 hands them to FacePhototaked. The view
        /// asks for neither.
        /// </summary>
        public Tuple<bool, bool> OnFaceDetected(Face face)
        {
            return new Tuple<bool, bool>(false, false);
        }

        /// <summary>
        /// The native pictures are released right after this returns; the view keeps none.
        /// </summary>
        public void FacePhototaked(IEnumerable<object> photos)
        {
        }
    }
}
