/*
 * Checks the settings page's two list pickers. Choices should survive leaving the page and
 * relaunching, unknown stored values should show the first entries, and a shot should follow the
 * stored flash mode and shutter sound.
 */
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using WindowsPhone;
using Xunit;

namespace PhotoCam3D.Tests
{
    public class SettingsTests : PhoneTest
    {
        private static (int, int) Selected(Phone phone)
        {
            return (((ListPicker)phone.Page.FindName("CameraFlashModeListPicker")).SelectedIndex,
                    ((ListPicker)phone.Page.FindName("CameraShutterSoundListPicker")).SelectedIndex);
        }

        /// <summary>
        /// This writes straight into the application settings and saves them, so the next Launch
        /// reads these values.
        /// </summary>
        private static void Store(string flashMode, string shutterSound)
        {
            IsolatedStorageSettings.ApplicationSettings["CameraFlashMode"] = flashMode;
            IsolatedStorageSettings.ApplicationSettings["CameraShutterSound"] = shutterSound;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        [Fact]
        public void TheChosenSettingsAreKept()
        {
            var phone = Launch();
            phone.Tap("Settings");
            Assert.Contains("TextBlock: " + AppResources.SettingsPageTextBlockCameraFlashModeText, phone.Screen());
            phone.Pick("CameraFlashModeListPicker", 2);
            phone.Pick("CameraShutterSoundListPicker", 1);
            phone.Back();
            phone.Tap("Settings");
            Assert.Equal((2, 1), Selected(phone));
            // Closing and then launching again checks that the choices outlive the running app,
            // not only the page.
            phone.Close();

            phone = Launch();
            phone.Tap("Settings");
            Assert.Equal((2, 1), Selected(phone));
        }

        [Fact]
        public void AnUnknownStoredValueShowsTheDefaults()
        {
            Store("BRIGHT", "LOUD");
            var phone = Launch();

            phone.Tap("Settings");

            Assert.Equal((0, 0), Selected(phone));
        }

        [Fact]
        public void AShotUsesTheFlashModeAndPlaysNoSoundWhenItIsOff()
        {
            Store("AUTO", "OFF");
            // One all-black 64x48 picture is enough for the two taps, which open the camera page
            // and take a single shot.
            GiveCameraPictures(1, 64, 48, (x, y) => 0);
            var phone = Launch();

            phone.Tap("Capture");
            phone.Tap("Capture");

            Assert.Contains("flash Auto", Output.ToString());
            // The sound stub prints a "sound:" line on every Play, so no such line means nothing
            // was played.
            Assert.DoesNotContain("sound:", Output.ToString());
        }
    }
}
