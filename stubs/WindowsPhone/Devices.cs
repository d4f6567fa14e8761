// Stand-in of the phone's camera and camera key (Microsoft.Devices). The primary camera exists when the phone is
// given a folder of JPEG pictures; each shot takes the next picture in name order, scaled to the chosen resolution.
// Its events come from another thread, as on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone;
using SkiaSharp;
using System.Windows.Media.Imaging;

namespace Microsoft.Devices
{
    public enum CameraType { Primary, FrontFacing }

    public enum FlashMode { On = 1, Off = 2, Auto = 3, RedEyeReduction = 4 }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public CameraOperationCompletedEventArgs(bool succeeded, Exception exception) { Succeeded = succeeded; Exception = exception; }
        public bool Succeeded { get; }
        public Exception Exception { get; }
    }

    public sealed class ContentReadyEventArgs : EventArgs
    {
        internal ContentReadyEventArgs(Stream imageStream) { ImageStream = imageStream; }
        public Stream ImageStream { get; }
    }

    public abstract class Camera : IDisposable
    {
        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;

        /// <summary>The sensor sits turned by 90 degrees, as in most phones.</summary>
        public double Orientation { get { return 90; } }
        public IEnumerable<Size> AvailableResolutions { get; protected set; }
        public Size Resolution { get; set; }

        /// <summary>
        /// Dispose does nothing in this stub, whereas the phone's Camera releases the camera when
        /// it is disposed.
        /// </summary>
        public void Dispose() { }

        internal void Start()
        {
            Deployment.Current.Dispatcher.RunInBackground(() => Initialized?.Invoke(this, new CameraOperationCompletedEventArgs(true, null)));
        }
    }

    public sealed class PhotoCamera : Camera
    {
        private static readonly FlashMode[] SupportedFlashModes = { FlashMode.Off, FlashMode.On, FlashMode.Auto };
        private static int shots;
        private readonly string[] pictures;

        public PhotoCamera(CameraType type)
        {
            if (!IsCameraTypeSupported(type)) { throw new InvalidOperationException("There is no " + type + " camera."); }
            pictures = Pictures();
            SKImageInfo size;
            using (SKCodec codec = SKCodec.Create(pictures[0])) { size = codec.Info; }
            AvailableResolutions = new[] { 1, 2, 4 }.Select(d => new Size(size.Width / d, size.Height / d)).ToArray();
            Resolution = AvailableResolutions.First();
            FlashMode = FlashMode.Off;
        }

        /// <summary>
        /// Always true in this stub; on a phone the answer depends on the camera hardware.
        /// </summary>
        public bool IsFocusSupported { get { return true; } }
        public FlashMode FlashMode { get; set; }

        public event EventHandler<CameraOperationCompletedEventArgs> AutoFocusCompleted;
        public event EventHandler CaptureStarted;
        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;

        public static bool IsCameraTypeSupported(CameraType type)
        {
            return type == CameraType.Primary && Pictures().Length > 0;
        }

        /// <summary>Forgets the shots taken, as a new start of the phone would.</summary>
        internal static void Reset() { shots = 0; }

        public bool IsFlashModeSupported(FlashMode mode) { return SupportedFlashModes.Contains(mode); }

        public void Focus()
        {
            Deployment.Current.Dispatcher.RunInBackground(() => AutoFocusCompleted?.Invoke(this, new CameraOperationCompletedEventArgs(true, null)));
        }

        /// <summary>
        /// A shot here raises CaptureStarted and then CaptureImageAvailable only; the phone's
        /// PhotoCamera also raises CaptureThumbnailAvailable and CaptureCompleted, which this stub
        /// does not have.
        /// </summary>
        public void CaptureImage()
        {
            string picture = pictures[shots++ % pictures.Length];
            int width = (int)Resolution.Width, height = (int)Resolution.Height;
            Deployment.Current.Dispatcher.RunInBackground(() =>
            {
                CaptureStarted?.Invoke(this, EventArgs.Empty);
                var image = new MemoryStream();
                using (Stream file = File.OpenRead(picture))
                {
                    PictureDecoder.DecodeJpeg(file).SaveJpeg(image, width, height, 0, 90);
                }
                image.Position = 0;
                Console.WriteLine("camera: shot " + width + "x" + height + " from " + Path.GetFileName(picture) + ", flash " + FlashMode);
                CaptureImageAvailable?.Invoke(this, new ContentReadyEventArgs(image));
            });
        }

        private static string[] Pictures()
        {
            if (WindowsPhone.Phone.CameraFolder == null || !Directory.Exists(WindowsPhone.Phone.CameraFolder)) { return new string[0]; }
            return Directory.GetFiles(WindowsPhone.Phone.CameraFolder)
                .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>The viewfinder brush shows the camera, which then comes up (Initialized).</summary>
    public static class CameraVideoBrushExtensions
    {
        public static void SetSource(this VideoBrush brush, Camera camera)
        {
            brush.Source = camera;
            camera.Start();
        }
    }

    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;

        internal static void PressShutterKey() { ShutterKeyPressed?.Invoke(null, EventArgs.Empty); }

        /// <summary>Forgets the pages listening, as a new start of the phone would.</summary>
        internal static void Reset() { ShutterKeyPressed = null; }
    }
}
