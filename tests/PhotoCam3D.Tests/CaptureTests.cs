/*
 * Checks the capture flow on the simulated phone: a test fills the camera folder with pictures,
 * launches the app, taps app bar buttons or presses keys, and then reads the current page's
 * elements and the console lines that the phone and its stubs print. Each test starts from the
 * base class's state: no camera, an empty store and a 1 GiB working set limit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using WindowsPhone;
using Xunit;

namespace PhotoCam3D.Tests
{
    public class CaptureTests : PhoneTest
    {
        // The camera's pictures: red in the top left quarter, blue elsewhere.
        private const int Red = 0xFA1414, Blue = 0x1414FA;

        private void GiveCameraPictures(int count)
        {
            // Red covers x below 1296 and y below 972, which is half of 2592 and half of 1944, so
            // the red quarter sits top left.
            GiveCameraPictures(count, 2592, 1944, (x, y) => x < 1296 && y < 972 ? Red : Blue);
        }

        [Fact]
        public void CaptureTakesTwoShotsAndGoesBackToTheMainPage()
        {
            GiveCameraPictures(2);
            var phone = Launch();

            phone.Tap("Capture");
            Assert.IsType<CameraPage>(phone.Page);
            // The second tap takes the first shot, which the test expects to see as the
            // translucent overlay, 1296 wide.
            phone.Tap("Capture");
            var translucent = (Image)phone.Page.FindName("TranslucentImage");
            Assert.Equal(Visibility.Visible, translucent.Visibility);
            Assert.Equal(1296, ((WriteableBitmap)translucent.Source).PixelWidth);
            phone.PressShutterKey();

            Assert.IsType<MainPage>(phone.Page);
            // Split gives one more piece than there are matches, so two shot lines give three
            // pieces and a count of 2.
            Assert.Equal(2, Output.ToString().Split("camera: shot 1296x972").Length - 1);
            Assert.Equal(2, Output.ToString().Split("sound: plays").Length - 1);
            Assert.Equal(972, Shown(phone, "ColorAnaglyphImage").PixelHeight);
        }

        [Fact]
        public void ACameraPageLeftByBackIsLetGo()
        {
            GiveCameraPictures(1);
            var phone = Launch();

            WeakReference cameraPage = OpenAndLeaveTheCameraPage(phone);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.False(cameraPage.IsAlive);
        }

        /// <summary>
        /// The page is kept out of line so that no local in the calling test still holds it when
        /// GC.Collect runs, which could keep IsAlive true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference OpenAndLeaveTheCameraPage(Phone phone)
        {
            phone.Tap("Capture");
            var cameraPage = new WeakReference(phone.Page);
            phone.Back();
            return cameraPage;
        }

        [Theory]
        [InlineData(1L << 30, "1296x972")]
        [InlineData(90L * 1024 * 1024, "648x486")]
        public void TheCameraTakesTheLargestResolutionWithinTheMemory(long workingSetLimit, string resolution)
        {
            GiveCameraPictures(1);
            // This overrides the base constructor's 1 GiB and must come before Launch. At 90 MiB
            // the test expects 648x486, which is half of 1296x972 each way.
            Phone.ApplicationWorkingSetLimit = workingSetLimit;
            var phone = Launch();

            phone.Tap("Capture");
            phone.Tap("Capture");

            Assert.Contains("camera: shot " + resolution + " ", Output.ToString());
        }

        [Fact]
        public void TurningThePhoneToLandscapeRightTurnsViewfinderAndPicturesRound()
        {
            GiveCameraPictures(1);
            var phone = Launch();
            phone.Tap("Capture");

            phone.Rotate(PageOrientation.LandscapeRight);
            phone.Tap("Capture");

            Assert.Contains("viewfinder: camera, turned 180 degrees", phone.Screen());
            var picture = (WriteableBitmap)((Image)phone.Page.FindName("TranslucentImage")).Source;
            // Turned 180 degrees, the red top-left quarter lands bottom right, so the first pixel
            // is blue and the last is red.
            AssertColor(Blue, picture.Pixels[0]);
            AssertColor(Red, picture.Pixels[picture.Pixels.Length - 1]);
        }

        [Fact]
        public void WithoutACameraTheAppSaysSo()
        {
            // With no GiveCameraPictures call, the camera folder stays null from the base
            // constructor.
            var phone = Launch();

            phone.Tap("Capture");

            Assert.Contains("[" + AppResources.MessageBoxHeaderError + "] " + AppResources.MessageBoxMessageCameraOpenError, Output.ToString());
        }
    }
}
