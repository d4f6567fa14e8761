/*
 * Drives the primary camera to take two photos in a row and stores them in isolated storage as
 * first.jpg and second.jpg. Navigating to the page clears both bitmap fields and both files, opens
 * the camera and rotates the viewfinder. The shutter key or the app bar button starts a capture,
 * going through autofocus when the camera supports it. Each image arrives in
 * photoCamera_CaptureImageAvailable, which fills firstBitmap on the first shot and shows it as a
 * translucent overlay, then fills secondBitmap on the next shot and navigates back. Image size is
 * capped by a megapixel limit, with the tighter limit applied on low-memory devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.Linq;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Info;
using Microsoft.Devices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Phone.Tasks;

namespace PhotoCam3D
{
    public partial class CameraPage : PhoneApplicationPage
    {
        // Camera resolution eqauls to 2 Mpix only.
        // In other cases image processing is too slow.
        private const double IMAGE_MPIX_LIMIT       = 2;
        // If device available memory limit <= 90 MB - resizing required.
        // Otherwise there is a big chance to crash with OutOfMemeryException.
        private const double REDUCTION_MPIX_LIMIT   = 1;
        /// <summary>
        /// Set once in the constructor from the working set limit. When true, both the chosen
        /// camera resolution and each decoded image are held to REDUCTION_MPIX_LIMIT instead of
        /// IMAGE_MPIX_LIMIT.
        /// </summary>
        private Boolean needImageReduction;

        /// <summary>
        /// Degrees by which the viewfinder is rotated. The same angle, truncated to an integer,
        /// rotates each captured bitmap so the saved image matches what was shown.
        /// </summary>
        private double cameraRotation;

        /// <summary>
        /// The two bitmap fields double as the capture state: both null means the next image is the
        /// first shot, only secondBitmap null means it is the second, and both set means further
        /// images are ignored until OnNavigatedTo resets them.
        /// </summary>
        private WriteableBitmap firstBitmap;
        private WriteableBitmap secondBitmap;

        /// <summary>
        /// Created in OnNavigatedTo and disposed and nulled in OnNavigatingFrom. Handlers check for
        /// null because the camera may be missing or may have failed to open.
        /// </summary>
        private PhotoCamera photoCamera;

        // Constructor
        public CameraPage()
        {
            InitializeComponent();

            firstBitmap  = null;
            secondBitmap = null;

            photoCamera = null;

            Int64 applicationWorkingSetLimit;
            try
            {
                // 90 MB is 94,371,840 bytes, and a limit at or below it turns reduction on. If the
                // property cannot be read or cast, the catch leaves reduction off, so the larger
                // limit applies.
                applicationWorkingSetLimit = (Int64)DeviceExtendedProperties.GetValue("ApplicationWorkingSetLimit");

                if (applicationWorkingSetLimit <= (90*1024*1024))
                {
                    needImageReduction = true;
                }
                else
                {
                    needImageReduction = false;
                }
            }
            catch (Exception)
            {
                needImageReduction = false;
            }

            // The app bar button is added in code, and its click runs the same focus-then-capture
            // path as the hardware shutter key.
            ApplicationBarIconButton captureApplicationBarIconButton = 
                new ApplicationBarIconButton(new Uri("/Images/capture.png", UriKind.Relative));
            captureApplicationBarIconButton.Text = AppResources.ApplicationBarButtonCaptureText;
            captureApplicationBarIconButton.Click += CaptureButton_Click;
                        
            ApplicationBar.Buttons.Add(captureApplicationBarIconButton);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Subscribed here and removed in OnNavigatingFrom, so the key handler is attached only
            // while the page is shown and is not doubled on repeated visits.
            CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;

            // Resetting both bitmaps and hiding the overlay restarts the two-shot sequence each
            // time the page is shown, including when returning to it.
            firstBitmap  = null;
            secondBitmap = null;

            TranslucentImage.Visibility = Visibility.Collapsed;

            // Clean Isolated Storage up
            try
            {
                // Leftover first.jpg and second.jpg are deleted, so a file exists only once the
                // matching shot of this visit has been saved. Any storage error is swallowed and
                // the camera still opens.
                using (IsolatedStorageFile isolatedStorageFile = 
                    IsolatedStorageFile.GetUserStoreForApplication())
                {
                    String   firstImageFileName = "first.jpg";
                    String  secondImageFileName = "second.jpg";

                    if (isolatedStorageFile.FileExists(firstImageFileName))
                    {
                        isolatedStorageFile.DeleteFile(firstImageFileName);
                    }

                    if (isolatedStorageFile.FileExists(secondImageFileName))
                    {
                        isolatedStorageFile.DeleteFile(secondImageFileName);
                    }
                }
            }
            catch (Exception)
            {
            }

            if (PhotoCamera.IsCameraTypeSupported(CameraType.Primary) == true)
            {
                try
                {
                    // Initialized applies saved settings and resolution, AutoFocusCompleted
                    // triggers the actual capture, CaptureStarted plays the shutter sound and
                    // CaptureImageAvailable receives the JPEG.
                    photoCamera = new PhotoCamera(CameraType.Primary);

                    // Subscribe to Camera Events
                    photoCamera.Initialized += photoCamera_Initialized;
                
                    photoCamera.AutoFocusCompleted += photoCamera_AutoFocusCompleted;
                    photoCamera.CaptureImageAvailable += photoCamera_CaptureImageAvailable;

                    photoCamera.CaptureStarted += photoCamera_CaptureStarted;

                    // Set video brush source
                    ViewfinderBrush.SetSource(photoCamera);

                    // Calculate camera frame rotation
                    if (Orientation == PageOrientation.LandscapeLeft)
                    {
                        // The sensor angle is adjusted by the page orientation. For example, if
                        // photoCamera.Orientation reports 90, LandscapeLeft gives 0,
                        // LandscapeRight gives 180 and portrait keeps 90. OnOrientationChanged
                        // repeats the same calculation.
                        cameraRotation = photoCamera.Orientation - 90;
                    }
                    else if (Orientation == PageOrientation.LandscapeRight)
                    {
                        cameraRotation = photoCamera.Orientation + 90;
                    }
                    else
                    {
                        cameraRotation = photoCamera.Orientation;
                    }

                    ViewfinderTransform.Rotation = cameraRotation;
                }
                catch (Exception ex)
                {
                    // The error box is posted through a thread-pool item and then the UI
                    // dispatcher, so OnNavigatedTo returns before the message is shown. If the
                    // PhotoCamera constructor succeeded before the failure, photoCamera stays set
                    // and is disposed in OnNavigatingFrom.
                    ThreadPool.QueueUserWorkItem(delegate(Object stateInfo)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => 
                        {
                            MessageBox.Show(AppResources.MessageBoxMessageCameraOpenError + " " +
                                ex.Message.ToString(),
                                AppResources.MessageBoxHeaderError,
                                MessageBoxButton.OK);
                        });
                    });
                }
            }
            else
            {
                // Same deferred message path as the catch above. photoCamera stays null here, so
                // the capture handlers do nothing.
                ThreadPool.QueueUserWorkItem((Object stateInfo) =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => 
                    {
                        MessageBox.Show(AppResources.MessageBoxMessageCameraOpenError + " Primary camera is not available",
                            AppResources.MessageBoxHeaderError,
                            MessageBoxButton.OK);
                    });
                });
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            CameraButtons.ShutterKeyPressed -= CameraButtons_ShutterKeyPressed;

            // Disposing releases the camera when the page is left. Setting the field to null turns
            // any later shutter or button press into a no-op.
            if (photoCamera != null)
            {
                photoCamera.Dispose();
                photoCamera = null;
            }
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // Rotate video brush from camera.
            if (photoCamera != null)
            {
                // Only the viewfinder transform is updated here. Images already captured keep the
                // rotation they were given when they arrived.
                if (Orientation == PageOrientation.LandscapeLeft)
                {
                    cameraRotation = photoCamera.Orientation - 90;
                }
                else if (Orientation == PageOrientation.LandscapeRight)
                {
                    cameraRotation = photoCamera.Orientation + 90;
                }
                else
                {
                    cameraRotation = photoCamera.Orientation;
                }

                ViewfinderTransform.Rotation = cameraRotation;
            }
        }

        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            if (photoCamera != null)
            {
                try
                {
                    // With focus support the capture is deferred: Focus raises AutoFocusCompleted,
                    // and that handler calls CaptureImage. Calls that throw are swallowed, so the
                    // press is simply ignored.
                    if (photoCamera.IsFocusSupported == true)
                    {
                        photoCamera.Focus();
                    }
                    else
                    {
                        photoCamera.CaptureImage();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Mirrors CameraButtons_ShutterKeyPressed so the on-screen button and the hardware key
        /// behave the same.
        /// </summary>
        private void CaptureButton_Click(object sender, EventArgs e)
        {
            if (photoCamera != null)
            {
                try
                {
                    if (photoCamera.IsFocusSupported == true)
                    {
                        photoCamera.Focus();
                    }
                    else
                    {
                        photoCamera.CaptureImage();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void photoCamera_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            // Camera settings are applied on the UI dispatcher, as is the work of every camera
            // event handler below.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Get saved flash mode
                try
                {
                    String flashMode;
                    // Only the exact strings OFF, ON and AUTO are honoured, and only when the
                    // camera supports that mode. Any other stored value leaves the flash mode as
                    // the camera has it. With no stored value, the flash is turned off if
                    // possible.
                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<String>(
                        "CameraFlashMode", out flashMode) == true)
                    {
                        if ((flashMode == "OFF") && 
                            (photoCamera.IsFlashModeSupported(FlashMode.Off) == true))
                        {
                            photoCamera.FlashMode = FlashMode.Off;
                        }
                        else if ((flashMode == "ON") && 
                            (photoCamera.IsFlashModeSupported(FlashMode.On) == true))
                        {
                            photoCamera.FlashMode = FlashMode.On;
                        }
                        else if ((flashMode == "AUTO") && 
                            (photoCamera.IsFlashModeSupported(FlashMode.Auto) == true))
                        {
                            photoCamera.FlashMode = FlashMode.Auto;
                        }
                    }
                    else if (photoCamera.IsFlashModeSupported(FlashMode.Off) == true)
                    {
                        photoCamera.FlashMode = FlashMode.Off;
                    }
                }
                catch (Exception)
                {
                }

                // Set photocamera resolution
                try
                {
                    // size starts at 0x0, so the first resolution within the limit always wins the
                    // area comparison.
                    Size size = new Size(0, 0);

                    // Get camera resolution list
                    IEnumerable<Size> resolutions = photoCamera.AvailableResolutions;
                    // Picks the largest area not above the limit. For example, from 640x480,
                    // 1024x768, 1600x1200 and 2592x1944, the 2 MP limit selects 1600x1200
                    // (1,920,000 px). With reduction the 1 MP check rejects that size, and
                    // 1024x768 (786,432 px) is kept.
                    for(int i = 0; i < resolutions.Count<Size>(); i++)
                    {
                        Size res = resolutions.ElementAt<Size>(i);

                        // Find the highest resolution 
                        if (((res.Width * res.Height) > (size.Width * size.Height)) &&
                            ((res.Width * res.Height) <= (IMAGE_MPIX_LIMIT * 1000000)))
                        {
                            if (needImageReduction == true)
                            {
                                if ((res.Width * res.Height) <= (REDUCTION_MPIX_LIMIT * 1000000))
                                {
                                    size = res;
                                }
                            }
                            else
                            {
                                size = res;
                            }
                        }
                    }

                    // If no resolution fits, size stays 0x0 and the camera keeps its current
                    // resolution. The decode step later still shrinks oversized images.
                    if ((size.Width != 0) && (size.Height != 0))
                    {
                        photoCamera.Resolution = size;
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void photoCamera_AutoFocusCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Capture follows focus whether or not focusing succeeded, because the result
                    // in e is not checked.
                    photoCamera.CaptureImage();
                }
                catch (Exception)
                {
                }
            });
        }

        private void photoCamera_CaptureStarted(object sender, EventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Get saved shutter sound state
                try
                {
                    String shutterSoundState;
                    // The sound plays when the setting is missing or equals ON. Any other stored
                    // value keeps the capture silent. The WAV is read from the app's resources and
                    // a new instance is created on each capture.
                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<String>(
                        "CameraShutterSound", out shutterSoundState) == true)
                    {
                        if (shutterSoundState == "ON")
                        {
                            SoundEffectInstance shutterSoundEffectInstance =
                                SoundEffect.FromStream(
                                    Application.GetResourceStream(
                                        new Uri("Sounds/shutter.wav", UriKind.Relative)).Stream).CreateInstance();
                            shutterSoundEffectInstance.Play();
                        }
                    }
                    else
                    {
                        SoundEffectInstance shutterSoundEffectInstance =
                            SoundEffect.FromStream(
                                Application.GetResourceStream(
                                    new Uri("Sounds/shutter.wav", UriKind.Relative)).Stream).CreateInstance();
                        shutterSoundEffectInstance.Play();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void photoCamera_CaptureImageAvailable(object sender, ContentReadyEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // firstBitmap being null selects the first-shot branch. It is assigned only after
                // decoding succeeds, so a failed decode leaves the page waiting for the first shot
                // again.
                if (firstBitmap == null)
                {
                    // Showing first image in translucent image
                    try
                    {
                        // (!) Image orientation depends on device manufacturer.
                        // It's nessessary to use PictureDecoder for correct display photo.                        
                        WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(e.ImageStream);

                        // When reduction is on, the 1 MP check comes first and the 2 MP branch is
                        // skipped for those images. Either branch scales both sides by the square
                        // root of the area ratio, so the result lands just under the limit.
                        if ((needImageReduction == true) && 
                            ((bitmap.PixelWidth * bitmap.PixelHeight) > (REDUCTION_MPIX_LIMIT * 1000000)))
                        {
                            // Example with reduction: 1600x1200 is 1,920,000 px, and factor =
                            // sqrt(1.92) ≈ 1.386, which gives about 1154x866, just under 1 MP.
                            Double factor = 
                                Math.Sqrt((bitmap.PixelWidth * bitmap.PixelHeight)/(REDUCTION_MPIX_LIMIT * 1000000));
                            firstBitmap = bitmap.Resize((Int32)(bitmap.PixelWidth / factor), 
                                                        (Int32)(bitmap.PixelHeight / factor), 
                                                        WriteableBitmapExtensions.Interpolation.NearestNeighbor);
                        }
                        else if ((bitmap.PixelWidth * bitmap.PixelHeight) > (IMAGE_MPIX_LIMIT * 1000000))
                        {
                            // Example: 2048x1536 is 3,145,728 px, and factor = sqrt(1.572864) ≈
                            // 1.254. Truncating then gives 1632x1224 (1,997,568 px).
                            Double factor = 
                                Math.Sqrt((bitmap.PixelWidth * bitmap.PixelHeight)/(IMAGE_MPIX_LIMIT * 1000000));
                            firstBitmap = bitmap.Resize((Int32)(bitmap.PixelWidth / factor), 
                                                        (Int32)(bitmap.PixelHeight / factor), 
                                                        WriteableBitmapExtensions.Interpolation.NearestNeighbor);
                        }
                        else
                        {
                            firstBitmap = bitmap;
                        }

                        // Rotates by the viewfinder angle cast to Int32, so the saved and overlaid
                        // image has the orientation the viewfinder showed.
                        firstBitmap = firstBitmap.Rotate((Int32)cameraRotation);

                        try
                        {
                            using (IsolatedStorageFile isolatedStorageFile = 
                                IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                String imageFileName = "first.jpg";

                                if (isolatedStorageFile.FileExists(imageFileName))
                                {
                                    isolatedStorageFile.DeleteFile(imageFileName);
                                }

                                // The existing file is deleted first so CreateFile starts a fresh
                                // one. SaveJpeg then writes at full bitmap size with orientation 0
                                // and quality 100.
                                using (IsolatedStorageFileStream imageFileStream = 
                                    isolatedStorageFile.CreateFile(imageFileName))
                                {
                                    firstBitmap.SaveJpeg(imageFileStream,
                                                         firstBitmap.PixelWidth, 
                                                         firstBitmap.PixelHeight, 
                                                         0, 100);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A save failure is reported but does not stop the sequence.
                            // firstBitmap is already set, so the overlay still appears and the
                            // next capture is taken as the second shot.
                            MessageBox.Show(AppResources.MessageBoxMessageImageSaveError + " " +
                                ex.Message.ToString(),
                                AppResources.MessageBoxHeaderError,
                                MessageBoxButton.OK);
                        }

                        // The first shot is shown in TranslucentImage, which stays visible until
                        // OnNavigatedTo collapses it again.
                        TranslucentImage.Source = firstBitmap;
                        TranslucentImage.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(AppResources.MessageBoxMessageImageOpenError + " " +
                            ex.Message.ToString(),
                            AppResources.MessageBoxHeaderError,
                            MessageBoxButton.OK);
                        return;
                    }
                }
                else if (secondBitmap == null)
                {
                    try
                    {
                        // (!) Image orientation depends on device manufacturer.
                        // It's nessessary to use PictureDecoder for correct display photo.                        
                        WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(e.ImageStream);

                        // Same size capping as the first shot, with identical limits and factors,
                        // applied to secondBitmap.
                        if ((needImageReduction == true) && 
                            ((bitmap.PixelWidth * bitmap.PixelHeight) > (REDUCTION_MPIX_LIMIT * 1000000)))
                        {
                            Double factor = 
                                Math.Sqrt((bitmap.PixelWidth * bitmap.PixelHeight)/(REDUCTION_MPIX_LIMIT * 1000000));
                            secondBitmap = bitmap.Resize((Int32)(bitmap.PixelWidth / factor), 
                                                         (Int32)(bitmap.PixelHeight / factor), 
                                                         WriteableBitmapExtensions.Interpolation.NearestNeighbor);
                        }
                        else if ((bitmap.PixelWidth * bitmap.PixelHeight) > (IMAGE_MPIX_LIMIT * 1000000))
                        {
                            Double factor = 
                                Math.Sqrt((bitmap.PixelWidth * bitmap.PixelHeight)/(IMAGE_MPIX_LIMIT * 1000000));
                            secondBitmap = bitmap.Resize((Int32)(bitmap.PixelWidth / factor), 
                                                         (Int32)(bitmap.PixelHeight / factor), 
                                                         WriteableBitmapExtensions.Interpolation.NearestNeighbor);
                        }
                        else
                        {
                            secondBitmap = bitmap;
                        }

                        // Each shot uses the cameraRotation current when it arrives, so a rotation
                        // between shots gives the two images different angles.
                        secondBitmap = secondBitmap.Rotate((Int32)cameraRotation);

                        try
                        {
                            using (IsolatedStorageFile isolatedStorageFile = 
                                IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                String imageFileName = "second.jpg";

                                if (isolatedStorageFile.FileExists(imageFileName))
                                {
                                    isolatedStorageFile.DeleteFile(imageFileName);
                                }

                                using (IsolatedStorageFileStream imageFileStream = 
                                    isolatedStorageFile.CreateFile(imageFileName))
                                {
                                    // Saved to second.jpg at the same full size and quality as the
                                    // first image.
                                    secondBitmap.SaveJpeg(imageFileStream,
                                                          secondBitmap.PixelWidth, 
                                                          secondBitmap.PixelHeight, 
                                                          0, 100);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(AppResources.MessageBoxMessageImageSaveError + " " +
                                ex.Message.ToString(),
                                AppResources.MessageBoxHeaderError,
                                MessageBoxButton.OK);
                        }

                        // After the second shot the page goes back, even if saving failed. When
                        // there is no page to go back to, the page stays, and later captures fall
                        // through both branches and are ignored.
                        if (NavigationService.CanGoBack == true)
                        {
                            NavigationService.GoBack();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(AppResources.MessageBoxMessageImageOpenError + " " +
                            ex.Message.ToString(),
                            AppResources.MessageBoxHeaderError,
                            MessageBoxButton.OK);
                        return;
                    }
                }
            });
        }       
    }
}
