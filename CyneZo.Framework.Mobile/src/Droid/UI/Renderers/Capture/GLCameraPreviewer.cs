/*
 * Shows an Android Camera preview in a TextureView with an EdgeView overlay on top, and passes
 * preview frames to a document detector. OpenCamera opens the camera, OnSurfaceTextureAvailable
 * sizes, orients and starts it once the surface exists, and StopCamera releases it. App status
 * changes drive DisableView and EnableView, which pause and resume this cycle. Camera settings
 * appear as named list parameters on the ImageDocumentCameraView, and their ValueChanged events
 * reach ConfigDevice through the Config handlers. Each frame update copies a bitmap for detection
 * unless one is already being processed; the corner points return through OnDocumentDetected to
 * the overlay, with isPreviewRunning, isupdating and taking carrying state between callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using View = Android.Views.View;

using static Android.Hardware.Camera;

using CyneZo.Framework.Logging;

using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture.Listener;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Mobile.Services;

using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile;
using SharpCompress;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    public class GLCameraPreviewer : ViewGroup, TextureView.ISurfaceTextureListener
    {
        /// <summary>
        /// Static, so StopCamera is serialized across every instance of this view, not just this
        /// one.
        /// </summary>
        private static readonly object          locker              = new object();

        /// <summary>
        /// Preview size chosen by ComputeSize, as width in X and height in Y; an X of zero means no
        /// size has been chosen yet and triggers ComputeSize on the next available surface.
        /// </summary>
        private Point                           PreviewSize 		= new Point( 0, 0 );
        private LoggingService                  logger              = LoggingService.Instance;
        private Camera                          _camera;
        /// <summary>
        /// Set when the surface size changes; OnLayout uses its aspect ratio to fit the preview
        /// child and falls back to the view's own size while it is null.
        /// </summary>
        private Size                            previewSize;
        private int                             cameraId;

        /// <summary>
        /// Size of the bitmap copied for detection, set from PreviewSize once the preview starts;
        /// the edge overlay scales detected points against the same size.
        /// </summary>
        internal  int                           decImageHeight;
        internal  int                           decImageWidth;

        /// <summary>
        /// Actual size of the last bitmap sent to the detector; stays -1 until the first frame is
        /// processed.
        /// </summary>
        internal float                          DetectingImage_Width      = -1;
        internal float                          DetectingImage_Height     = -1;

        /// <summary>
        /// Screen size in pixels, read once when the type is initialized.
        /// </summary>
        internal static int                     imgHeight           = UIUtils.ScreenHeightPX;
        internal static int                     imgWidth            = UIUtils.ScreenWidthPX;

        private IDeviceUtils                    deviceUtils;
        private EdgeView                        edge;
        private bool                            isFrontCamera;
        private bool                            isPreviewRunning;
        /// <summary>
        /// True while a detection is in progress; set when a frame goes to the detector and cleared
        /// in OnDocumentDetected, so only one frame is processed at a time.
        /// </summary>
        private bool                            isupdating;
        private TextureView                     mTextureView;
        private UIImageDocumentCamera  		    ParentView;
        /// <summary>
        /// Set while a picture is being taken so frame updates skip detection; reset by OpenCamera
        /// and EnableView.
        /// </summary>
        private bool                            taking;

        private DateTime                        updateExp = DateTime.Today.AddDays( 1 );
        private int                             waittime  = 5;

        private SensorListener                  sensor;
        /// <summary>
        /// Corner points of the most recent detection; emptied when a detection finds nothing.
        /// </summary>
        internal List<PointF>                   LastDetected;

        /// <summary>
        /// Receives the exception when EnableView fails, instead of the exception propagating.
        /// </summary>
        internal Action<System.Exception>       OnDeviceFaild;

        internal Size                           PictureSize;
        /// <summary>
        /// Tolerance in pixels when matching a supported size against the device camera aspect
        /// ratio in ComputeSize.
        /// </summary>
        private static double                   maxPixelDiff       = 10;
        private DocumentDetector                detector;
        private ImageDocumentCameraView         dcView;

        private FaceDetectionListener           faceListener;

        private static int                      idx = 0;

        public bool                             CameraIsSupported;
        /// <summary>
        /// Supported picture sizes matching the aspect ratio, cached by the first ComputeSize so
        /// later calls reuse the list; also the source of the PictureSize choices offered to the
        /// user.
        /// </summary>
        private List<Size>                      picSizes;

        #region Constructor & Destructors
        public GLCameraPreviewer(IntPtr ip, JniHandleOwnership os) : base(ip, os) { }

        /// <summary>
        /// The camera is not opened here; that waits for EnableView or the first available surface.
        /// </summary>
        public GLCameraPreviewer(Context context, ImageDocumentCameraView dcView, UIImageDocumentCamera parent) : base(context)
        {
            this.dcView         = dcView;
            ParentView          = parent;
            deviceUtils         = ServiceRepository.GetService<IDeviceUtils>();
            logger              = LoggingService.Instance;

            // StatusChanged is a static event, so Dispose must remove this handler or the event
            // keeps this instance reachable.
            StatusService.StatusChanged += StatusService_StatusChanged;
        }

        #endregion

        #region Unrelated methods

        /// <summary>
        /// Does nothing unless the preview is running, so repeated calls are harmless.
        /// </summary>
        public void DisableView()
        {
            logger.I("GLCameraPreview", "DisavleView");
            if ( isPreviewRunning )
            {
                 isPreviewRunning       = false;
                 isupdating             = false;
                StopCamera();

                dcView.IsRunning        = false;

                // sensor is created by EnableView; this assumes EnableView ran before the preview
                // was started.
                sensor.Stop();

                if(detector != null)
                    detector.Enable = false;

                {
                    // Handlers are removed so that DefineParams, which subscribes again when the
                    // camera reopens, does not add a second copy of each.
                    dcView.CameraParameters.ForEach(
                      x  => {
                            x.ValueChanged -= ConfigFlash;
                            x.ValueChanged -= ConfigFocus;
                            x.ValueChanged -= ConfigEffect;
                                x.ValueChanged -= ConfigPictureSize;
                        } );
                }
                isupdating = false;
            }
        }

        /// <summary>
        /// Resumes after DisableView. It reopens the camera if StopCamera released it (and sets up
        /// the preview on a surface that is still available), otherwise it reconnects the kept
        /// instance. Any failure goes to OnDeviceFaild instead of being thrown.
        /// </summary>
        public void EnableView()
        {
            if ( !isPreviewRunning )
            {
                try
                {
                    if ( _camera == null )
                    {
                        OpenCamera();
                        // A surface that stayed available (e.g. the screen turned off and on) gets
                        // no new callback, so the preview is set up on it here.
                        if ( mTextureView != null && mTextureView.IsAvailable )
                            OnSurfaceTextureAvailable( mTextureView.SurfaceTexture, mTextureView.Width, mTextureView.Height );
                    }
                    else
                    {
                        // The kept camera object is reconnected to the service before its preview
                        // restarts.
                        _camera.Unlock();
                        _camera.Reconnect();
                        _camera.StartPreview();
                    }
                    // The texture view reports to this class, so creating it here leads to
                    // OnSurfaceTextureAvailable once its surface is ready.
                    if ( mTextureView.IsDisposedOrNull() )
                    {
                        mTextureView = new TextureView( Context );
                        mTextureView.SurfaceTextureListener = this;
                        this.AddView( mTextureView);
                    }
                    if ( edge == null )
                    {
                        edge = new EdgeView( Context, dcView);

                        this.AddView( edge );
                    }
                    mTextureView.Enabled    = true;
                    // The sensor listener is created once and then restarted on each enable.
                    if ( sensor == null )
                        sensor  = new SensorListener(dcView );
                    sensor.Start();

                    if( detector != null)
                        detector.Enable = true;

                    taking = false;
                }
                catch (System.Exception ex)
                {
                    if ( OnDeviceFaild != null )
                    {
                        OnDeviceFaild.Invoke( ex );
                    }
                    logger.I("GLCameraView", ex.ToString());
                }
            }
        }

        #endregion
        #region TextureView

        /// <summary>
        /// Opens the camera if needed, then chooses sizes, publishes the picture size choices,
        /// attaches the surface, sets the display rotation, starts the preview and sets up face and
        /// document detection.
        /// </summary>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            // A camera that is already running skips reopening and only has its parameters and
            // preview reapplied below.
            if ( !isPreviewRunning || null == _camera)
            {
                try
                {
                    if ( _camera == null )
                    {
                        OpenCamera();
                    }
                }
                catch(System.Exception ex)
                {
                    logger.I( "GlCameraView=>OnSurfaceTextureAvailable", "OpenCamera", ex.ToString() );
                    // Retries one second later; returning false makes the timer fire once, and the
                    // retried call can schedule another retry if opening fails again.
                    Xamarin.Forms.Device.StartTimer( TimeSpan.FromSeconds( 1 ), () =>
                    {
                        OnSurfaceTextureAvailable( surface, width, height );
                        return false;
                    } );
                }

                isPreviewRunning = true;

                if(dcView != null)
                    dcView.IsRunning = true;
            }

            if(_camera != null)
            {
                Parameters param    = _camera.GetParameters();
                // Starts from the camera's current picture size; ComputeSize replaces it when it
                // runs.
                PictureSize         = param.PictureSize;

                // Sizes are computed only on the first surface or when the cached size list is
                // missing; later surfaces reuse PreviewSize.
                if(PreviewSize.X == 0 || picSizes == null)
                {
                    ComputeSize( width, height);
                }

                param.PictureFormat = global::Android.Graphics.ImageFormatType.Jpeg;
                param.JpegQuality = 100;
                param.SetPictureSize( PictureSize.Width, PictureSize.Height );
                param.SetPreviewSize( PreviewSize.X, PreviewSize.Y );

                try
                {
                     _camera.SetParameters(param);
                }
                catch(System.Exception ex)
                {
                    logger.I("GlCameraView=>OnSurfaceTextureAvailable", "SetParameters", ex.ToString() );
                }

                // Each choice is formatted as "W X H", the format ConfigPictureSize parses back;
                // for example 1920 by 1080 becomes "1920 X 1080".
                List<string> sizes = picSizes.Select( x => string.Format( "{0} X {1}", x.Width, x.Height)).ToList();

                DefineParams("PictureSize", sizes,
                    string.Format( "{0} X {1}", param.PictureSize.Width, param.PictureSize.Height),
                    ConfigPictureSize);

                // The texture view takes the exact preview pixel size and is centered in its
                // parent.
                mTextureView.LayoutParameters = new FrameLayout.LayoutParams(PreviewSize.X, PreviewSize.Y, GravityFlags.Center);

                try
                {
                    _camera.SetPreviewTexture(surface);
                }
                catch (System.IO.IOException ex)
                {
                    logger.I("GlCameraView=>OnSurfaceTextureAvailable", "SetPreviewTexure", ex.Message );
                }

                var rot                 = UIUtils.MainActivity.WindowManager.DefaultDisplay.Rotation;

                int degree              = 0;
                // Maps display rotation to camera display orientation: natural portrait
                // (Rotation0) gives 90, Rotation90 gives 0, Rotation180 gives 270 and Rotation270
                // gives 180.
                switch ( rot )
                {
                    case SurfaceOrientation.Rotation0:
                        degree          = 90;
                        break;

                    case SurfaceOrientation.Rotation90:
                        degree = 0;
                        break;

                    case SurfaceOrientation.Rotation180:
                        degree          = 270;
                        break;

                    case SurfaceOrientation.Rotation270:
                        degree          = 180;
                        break;
                }
                // The front camera adds a device-specific offset modulo 360; for example 90 plus
                // an offset of 180 gives 270.
                if ( isFrontCamera )
                {
                    degree              = ( degree + deviceUtils.Hardware.FrontCameraRotateDegree ) % 360;
                }
                _camera.SetDisplayOrientation( degree );
                // Detection bitmaps use the same size as the preview.
                decImageWidth  = PreviewSize.X;
                decImageHeight = PreviewSize.Y;

                _camera.StartPreview();

                try
                {
                    if ( dcView.UseFaceDetection  )
                    {
                        if ( faceListener == null )
                            faceListener        = new FaceDetectionListener(dcView, this);
                        // The face listener receives the same rotation and preview size used for
                        // display.
                        faceListener.InitMatrix( degree, PreviewSize );
                        _camera.SetFaceDetectionListener( faceListener );
                        _camera.StartFaceDetection();

                        // 20181106 added for native processor
                        dcView.FaceDetectionSupported = true;
                    }

                    // An exception during face detection setup jumps to the catch, so the document
                    // detector is not created on that call.
                    if ( dcView.UseDocumentDetection )
                    {
                        // A new detector is created each time a surface becomes available,
                        // replacing one made in OpenCamera; its results go to OnDocumentDetected.
                        detector            = new DocumentDetector(this, dcView);
                        detector.OnDetected = OnDocumentDetected;
                    }
                }
                catch (System.Exception ex)
                {
                    // 20181106 added for native processor
                    dcView.FaceDetectionSupported =  false;

                    logger.E("GlCameraView=>OnSurfaceTextureAvailable","SetFaceDetection", ex.ToString());
                }
            }
        }


        /// <summary>
        /// faceListener exists only after a surface was set up with UseFaceDetection on; otherwise
        /// this call has nothing to forward to.
        /// </summary>
        internal void TakeFacePicture(Tuple<bool, bool> tuple)
        {
            faceListener.TakeFacePicture(tuple);
        }


        /// <summary>
        /// Stops and releases the camera when the surface goes away; returning true tells Android
        /// the SurfaceTexture can be released after this call.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            logger.I( "GLCameraPreview", "OnSurfaceTextureDestroyed" );
            if(isPreviewRunning)
            {
                try { StopCamera(); }
                catch(System.Exception ex) { logger.I( "GLCameraPreview", "StopCamera: {0}", ex.ToString()); }

                isPreviewRunning        = false;
            }
            return true;
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            // Without a camera (released or not yet opened) there is nothing to resize.
            if(null == _camera)
                return;

            if(isPreviewRunning)
            {
                _camera.StopPreview();
                _camera.StopFaceDetection();
            }

            // previewSize is what OnLayout reads, so the RequestLayout at the end refits the
            // preview to the new size.
            previewSize                 = new Size(_camera, width, height);
            Parameters parameters       = _camera.GetParameters();
            var pictureSizes            = parameters.SupportedPictureSizes;
            // The last supported picture size is taken, whatever the order the device lists them
            // in.
            if ( pictureSizes.Count > 0 )
            {
                Size picSize            = pictureSizes.Last();
                parameters.SetPictureSize( picSize.Width, picSize.Height );
            }
            parameters.SetPreviewSize( previewSize.Width, previewSize.Height );

            // The preview stopped above starts again, with face detection if it was running.
            if(isPreviewRunning)
            {
                _camera.StartPreview();
                if(dcView.FaceDetectionSupported == true)
                    _camera.StartFaceDetection();
            }

            this.RequestLayout();
        }

        /// <summary>
        /// Runs for every new preview frame; it passes at most one frame at a time to the detector,
        /// skips frames while a picture is taken, and clears the busy flag when detection is off or
        /// the view is not ready.
        /// </summary>
        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
            if ( taking )
            {
                logger.D( "OnSurfaceTextureUpdated", "Taking" );
                return;
            }

            if ( mTextureView == null || !isPreviewRunning || !mTextureView.IsAvailable ||!dcView.UseDocumentDetection )
            {
                isupdating      = false;
                return;
            }

            // A frame arriving while a detection is still running is dropped rather than queued.
            if ( isupdating )
            {
                if ( DateTime.Now > updateExp )
                {
                    logger.I( "OnSurfaceTextureUpdated", "Updating longer than {0} seconds!!", (DateTime.Now - updateExp).TotalSeconds );
                }
                return;
            }


            // Copies the current frame scaled to the detection size; a null result skips this
            // frame.
            Bitmap img = mTextureView.GetBitmap(decImageWidth, decImageHeight);
            if ( img ==null )
                return;

            // 20181106 added for native processor

            DetectingImage_Width        = img.Width;
            DetectingImage_Height       = img.Height;
            // Set before Detect so frames that arrive during detection are dropped;
            // OnDocumentDetected clears it.
            isupdating          = true;
            detector.Detect( img );
        }

        /// <summary>
        /// Attaches a surface holder only when a camera is open; errors are logged, not thrown.
        /// </summary>
        public void SurfaceCreated(Android.Views.ISurfaceHolder holder)
        {
            try
            {
                if ( _camera != null )
                {
                    _camera.SetPreviewDisplay(holder);
                }
            }catch (System.Exception ex)
            {
                logger.I("SurfaceCreated", ex.ToString() );
            }
        }

        /// <summary>
        /// Stops the preview and face detection but keeps the camera open.
        /// </summary>
        public void SurfaceDestroyed(Android.Views.ISurfaceHolder holder)
        {
            if (isPreviewRunning && _camera != null)
            {
                _camera.StopPreview();
                _camera.StopFaceDetection();
            }
        }

        /// <summary>
        /// Only the JPEG callback is passed; the shutter, raw and postview callbacks are null.
        /// </summary>
        public void TakePicture(Camera.IPictureCallback cb)
        {
            try
            {
                // Set first so frame updates stop sending frames to the detector during the
                // capture.
                taking = true;
                _camera.SetPreviewCallback( null );
                _camera.TakePicture(null, null, null, cb);
            }catch(System.Exception ex)
            {
                logger.E("TakePicture", ex);
                // The error is shown to the user as well as logged, and is not thrown.
                deviceUtils.ShowError( ex.Message );
            }
        }

        #endregion

        #region Private
        /// <summary>
        /// Selects the first camera whose facing matches UseFrontCamera, releases any camera
        /// already held, opens the selected one and registers its flash, effect and focus choices;
        /// failures are logged and thrown again.
        /// </summary>
        private void OpenCamera()
        {
            try
            {
                CameraInfo info      = new CameraInfo();
                // If no camera matches the requested facing, cameraId keeps its previous value,
                // initially 0.
                if(NumberOfCameras >= 1 )
                {
                    for(int cID = 0; cID < NumberOfCameras; cID++)
                    {
                        Android.Hardware.Camera.GetCameraInfo( cID, info );

                        if(( info.Facing == (dcView.UseFrontCamera ? CameraFacing.Front : CameraFacing.Back)  )    )
                        {
                            cameraId    = cID;
                            break;
                        }
                    }
                }

                // isFrontCamera is read from the camera actually chosen, so it is correct even
                // when no camera matched the requested facing.
                Android.Hardware.Camera.GetCameraInfo( cameraId, info );
                isFrontCamera        = info.Facing == CameraFacing.Front;

                if(_camera != null)
                {
                    _camera.Release();
                    _camera             = null;
                }

                _camera = Android.Hardware.Camera.Open( cameraId );

                // A setting is offered only when the device reports supported values for it.
                var flashModes      = _camera.GetParameters().SupportedFlashModes;
                if ( flashModes != null && flashModes.Count != 0 )
                {
                    DefineParams("Flash", flashModes, _camera.GetParameters().FlashMode, ConfigFlash);
                }

                var effects         = _camera.GetParameters().SupportedColorEffects;
                if ( effects != null && effects.Count != 0 )
                {
                    DefineParams("Effect", effects, _camera.GetParameters().ColorEffect, ConfigEffect);
                }

                var focus           = _camera.GetParameters().SupportedFocusModes;
                if ( focus != null && focus.Count != 0 )
                {
                    DefineParams("Focus", focus, _camera.GetParameters().FocusMode, ConfigFocus);
                }

                // An existing detector is kept; OnSurfaceTextureAvailable may replace it later.
                if(dcView.UseDocumentDetection && detector == null)
                    detector          = new DocumentDetector(this, dcView);
                taking              = false;
            }catch(System.Exception ex)
            {
                logger.I( "OpenCamera", ex.ToString() );
                throw ex;
            }
        }

        /// <summary>
        /// The first call for a name adds a list parameter with the camera's current value. Later
        /// calls run the handler at once with the stored parameter, so a newly opened camera takes
        /// the value the user picked. The handler is subscribed in both cases.
        /// </summary>
        private void DefineParams(string name, IList<string> values, string current, EventHandler handler)
        {
            // Parameters are matched by exact name, so "Flash", "Effect", "Focus" and
            // "PictureSize" each exist at most once.
            CameraParameter para = dcView.CameraParameters.FirstOrDefault( x => x.Name.Equals(name));
            if(para == null)
            {
                para = new ListCameraParameter(name, values, current);
                dcView.CameraParameters.Add(para);
            }else
            {
                handler( para, EventArgs.Empty );
            }

            para.ValueChanged       += handler;
        }

        /// <summary>
        /// Applies a chosen "W X H" picture size, reconfiguring only when it differs from the
        /// camera's current size.
        /// </summary>
        private void ConfigPictureSize(object sender, EventArgs e)
        {
            var dpara = sender as ListCameraParameter;
            if ( dpara != null )
            {
                var size    = _camera.GetParameters().PictureSize;
                // Splits on the uppercase X and trims each part; "1920 X 1080" gives [1920, 1080].
                var param   = dpara.Value.Split( new char[] { 'X'} ).Select( x => Convert.ToInt32(x.Trim()) ).ToArray();

                ConfigDevice( size.Width != param[0] ||  size.Height != param[1] ,
                    p => {
                        p.SetPictureSize( param[0], param[1] );
                    }  );
            }
        }

        /// <summary>
        /// Flash, effect and focus below follow the same pattern: compare the chosen value with the
        /// camera's current one and reconfigure only if they differ.
        /// </summary>
        private void ConfigFlash(object sender, EventArgs e)
        {
            var dpara = sender as ListCameraParameter;
            if ( dpara != null )
            {
                ConfigDevice( _camera.GetParameters().FlashMode != dpara.Value,
                    p => {
                        p.FlashMode = dpara.Value;
                    }  );
            }
        }

        private void ConfigEffect(object sender, EventArgs e)
        {
            var dpara = sender as ListCameraParameter;
            if ( dpara != null )
            {
                ConfigDevice( _camera.GetParameters().ColorEffect != dpara.Value,
                    p => {
                        p.ColorEffect = dpara.Value;
                    }  );
            }
        }

        private void ConfigFocus(object sender, EventArgs e)
        {
            var dpara = sender as ListCameraParameter;
            if ( dpara != null )
            {
                ConfigDevice( _camera.GetParameters().FocusMode != dpara.Value,
                    p => {
                        p.FocusMode = dpara.Value;
                    }  );
            }
        }

        /// <summary>
        /// Stops the preview, applies the change to a fresh parameter set, writes it back and
        /// restarts the preview. Failures are logged and not thrown. When no device utilities are
        /// registered, a Configuration failure is reported and the camera is left untouched.
        /// </summary>
        private void ConfigDevice(bool required, Action<Camera.Parameters> act)
        {
            if ( null == deviceUtils )
            {
                dcView.FireFailed( FailType.Configuration, null );
                return;
            }

            try{
                 if ( required )
                 {
                     _camera.StopPreview();

                     Parameters para = _camera.GetParameters();
                     act( para );
                     // PictureSize is kept in step with whatever the change leaves on the camera.
                     PictureSize        = para.PictureSize;
                     _camera.SetParameters( para );

                     _camera.StartPreview();
                 }
            }catch(System.Exception ex)
            {
                logger.E( "ConfigDevice", ex );
            }
        }


        private void Out(IList<string> modes , string cat)
        {
            if ( modes != null && modes.Count != 0 )
            {
                modes.ForEach( x=>
                {
                });
            }
        }

        #endregion

        /// <summary>
        /// Tears down child views, the camera, the status subscription, the sensor and the
        /// detectors; camera teardown runs only when a texture view exists, and its failures are
        /// logged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( mTextureView != null )
            {
                mTextureView.DestroyDrawingCache();
                try{
                    this.RemoveView(mTextureView);

                    ImageProcessingService.DisposeImage(mTextureView.Bitmap);

                    mTextureView.Dispose();

                    StopCamera();
                }
                catch(System.Exception ex)
                {
                    logger.I( "GLCameraPreview", "Dispose: {0}", ex.ToString() );
                }
            }

            if ( previewSize != null )
                previewSize.Dispose();

            if ( edge != null )
            {
                 RemoveView(edge);
                 edge.Dispose();
            }

            // Removing the static event handler lets this instance be collected.
            StatusService.StatusChanged -= StatusService_StatusChanged;

            if ( sensor != null )
            {
                sensor.Dispose();
            }

            if ( faceListener != null )
                faceListener.Dispose();

            if(detector != null)
            {
                detector.Dispose();
            }

            base.Dispose(disposing);
            System.GC.Collect();
        }

        /// <summary>
        /// Fits the first child, the texture view added before the edge view in EnableView, inside
        /// the bounds with previewSize's aspect ratio and centers it; the edge overlay gets the
        /// full bounds.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if(changed && ChildCount > 0)
            {
                View camVi  = GetChildAt(0);

                var width   = r - l;
                var height  = b - t;

                int previewWidth    = width;
                int previewHeight   = height;

                if(previewSize != null)
                {
                    previewWidth    = previewSize.Width;
                    previewHeight   = previewSize.Height;
                }

                // Cross-multiplication compares aspect ratios without division. For 1080 by 1920
                // bounds and a 1920 by 1080 preview, 1080*1080 is less than 1920*1920, so the else
                // branch gives a height of 1080*1080/1920 = 607, placed from 656 to 1263.
                if( width * previewHeight > height * previewWidth)
                {
                    int scaledChildWidth    = previewWidth * height / previewHeight;
                    camVi.Layout( (width - scaledChildWidth) / 2, 0, (width + scaledChildWidth)/2, height);
                }else
                {
                    int scaledChildHeight   = previewHeight * width / previewWidth;
                    camVi.Layout( 0, (height - scaledChildHeight)/2, width, (height + scaledChildHeight)/2);
                }

            }

            if ( edge != null )
                edge.Layout(l, t, r, b);
        }

        /// <summary>
        /// Takes whatever size the parent's measure specs allow; the children are sized in
        /// OnLayout.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width       = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            int height      = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);

            SetMeasuredDimension(width, height);
        }


        /// <summary>
        /// Picks a preview size and a picture size that match the device camera aspect ratio,
        /// setting CameraIsSupported to the result. If either list comes out empty,
        /// NotSupportedException is thrown and caught, making the result false.
        /// </summary>
        private bool ComputeSize( int width, int height)
        {
            // Reset first, so a failure further down leaves a 0 by 0 picture size.
            PictureSize        = new Size(_camera, 0, 0);

            try{
                Parameters parameters   = _camera.GetParameters();
                // Keeps sizes whose width is within maxPixelDiff of height times the aspect ratio,
                // in ascending height. With a ratio of 1.7778, 1920 by 1080 is kept (difference
                // near 0) and 1440 by 1080 is dropped (difference 480).
                var prevSizes           = parameters.SupportedPreviewSizes.Where( x => Math.Abs( x.Height * deviceUtils.Hardware.CameraAspectRatio - x.Width) < maxPixelDiff )
                                                .OrderBy(x => x.Height).ToArray();

                if(picSizes == null)
                    picSizes    = parameters.SupportedPictureSizes.Where( x => Math.Abs( x.Height * deviceUtils.Hardware.CameraAspectRatio - x.Width) < maxPixelDiff)
                        .OrderBy(x => x.Height).ToList();

                if ( prevSizes.Length == 0 || picSizes.Count == 0 )
                    throw new NotSupportedException();

                // The view width is compared with size heights because the preview is rotated by
                // 90 degrees. The first size at least as tall as the view is used; if none is, the
                // largest is used.
                Size s                  = prevSizes.FirstOrDefault( x => x.Height >= width );
                if ( null == s  )
                {
                    s                   = prevSizes.Last();
                }
                PreviewSize.X           = s.Width;
                PreviewSize.Y           = s.Height;
                logger.I("ComputeSize", "Preview size (W X H): {0} X {1} ", s.Width, s.Height);

                // Among picture sizes at least as tall as the view width, one is taken about a
                // third of the way up; for example, 7 candidates give index 2. Without candidates
                // the largest size is used.
                var pics                = picSizes.Where( x => x.Height >= width ).ToArray();
                if ( pics.Length == 0  )
                {
                    s                   = picSizes.Last();
                }
                else if(pics.Length == 1)
                {
                    s                   = pics[0];
                }
                else
                {
                    s                   = pics[ pics.Length/3];
                }

                PictureSize             = s;
                logger.I("ComputeSize", "Picture size (W X H): {0} X {1} ", s.Width, s.Height);

                CameraIsSupported       = true;
            }catch(System.Exception ex)
            {
                CameraIsSupported       = false;
                logger.I("ComputeSize", ex.ToString());
            }
            return  CameraIsSupported;
        }

        #region Document Edge

        /// <summary>
        /// Pauses the camera when the app goes to the background and resumes it on the matching
        /// foreground state, swallowing any exception from either.
        /// </summary>
        private void StatusService_StatusChanged(object sender, StatusService.StatusEventArgs e)
        {
            switch ( e.State)
            {
                case SystemState.Backgrounded:
                    try
                    {
                        DisableView();
                    }catch
                    {
                    }
                    break;

                case SystemState.Foreground | SystemState.Normal:
                    try{

                        EnableView();
                    }catch
                    {
                    }

                    break;
            }
        }

        /// <summary>
        /// Turns the flash off before release so the torch does not stay lit. The detector is also
        /// disposed; the surface callback, or EnableView on a surface that is still available,
        /// creates a new one.
        /// </summary>
        private void StopCamera()
        {
            // The static lock lets only one StopCamera run at a time, so two callers cannot
            // release the same camera.
            lock (locker )
            {
                if(null == _camera)
                {
                    logger.I( "GLCameraPreview=>StopCamera", "camera was disposed.");
                    return;
                }

                _camera.StopPreview();

                // A camera without flash may refuse the flash mode; it is released all the same.
                try
                {
                    Parameters  param       = _camera.GetParameters();
                    param.FlashMode         = Parameters.FlashModeOff;
                    _camera.SetParameters(param);
                }
                catch {}

                // Face detection is stopped only when it was reported as supported; an unset value
                // means face detection was never set up.
                if(dcView.FaceDetectionSupported.HasValue)
                {
                    if(dcView.FaceDetectionSupported.Value)
                    {
                        try                     { _camera.StopFaceDetection(); } catch {}
                    }
                }

                if ( detector != null )
                {
                    detector.Enable         = false;
                    detector.Dispose();
                }

                // The preview callback is cleared before release so no frame arrives for a
                // released camera.
                _camera.SetPreviewCallback( null );
                _camera.Release();

                _camera.Dispose();

                _camera                 = null;
            }
        }

        /// <summary>
        /// Runs when the detector finishes. An empty or null result clears the overlay and the
        /// stored points; otherwise the overlay is scaled from the detection size. In both cases
        /// the busy flag is cleared so the next frame can be processed.
        /// </summary>
        private void OnDocumentDetected(List<PointF> dt )
        {
            try
            {
                if ( dt == null || dt.Count == 0)
                {
                    if ( edge != null )
                        edge.Clear();
                    if ( LastDetected != null )
                        LastDetected.Clear();
                }
                else
                {
                    // The points are kept by reference as the latest detection.
                    edge.UpdatePoint(decImageWidth, decImageHeight, dt);
                    LastDetected        = dt;
                }
                // Runs after either branch so the next frame can be sent to the detector.
                isupdating  = false;
            }
            catch( System.Exception ex )
            {
                logger.I("Task_Detected", ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Waits in 100 ms steps until the texture view returns a frame.
        /// </summary>
        internal async  Task<Bitmap> GetBitmap()
        {
            // Requests width PreviewSize.Y and height PreviewSize.X, the preview size with its two
            // sides swapped.
            var img = mTextureView.GetBitmap(PreviewSize.Y, PreviewSize.X);

            while(img == null)
            {
                await Task.Delay( 100) ;
                img = mTextureView.GetBitmap(PreviewSize.Y, PreviewSize.X);
            }
            return img;
        }
    }
}
