/*
 * Shows and stores two camera settings, flash mode and shutter sound, as fixed strings in the
 * application settings. The constructor fills both pickers. Arriving on the page selects picker
 * items from the stored strings, and leaving the page writes the selections back and saves them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace PhotoCam3D
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// These values are positions in the picker lists built in the constructor, so the string
        /// order there must match: off, on, auto for flash, and on, off for shutter sound.
        /// </summary>
        private const int CAMERA_FLASH_OFF = 0;
        private const int CAMERA_FLASH_ON = 1;
        private const int CAMERA_FLASH_AUTO = 2;
        private const int CAMERA_SHUTTER_ON = 0;
        private const int CAMERA_SHUTTER_OFF = 1;

        public SettingsPage()
        {
            InitializeComponent();

            // The display strings come from resources, but only the picker positions are turned
            // into stored values, mapped to the fixed keys OFF, ON and AUTO. The stored values
            // therefore do not depend on the display language.
            string[] cameraFlashModesList = { AppResources.CameraFlashModeOffString, AppResources.CameraFlashModeOnString, AppResources.CameraFlashModeAutoString };

            CameraFlashModeListPicker.ItemsSource = cameraFlashModesList;

            string[] cameraShutterSoundList = { AppResources.CameraShutterSoundOnString, AppResources.CameraShutterSoundOffString };

            CameraShutterSoundListPicker.ItemsSource = cameraShutterSoundList;

            ApplicationBarIconButton helpApplicationBarButton = new ApplicationBarIconButton(new Uri("/Images/help.png", UriKind.Relative));
            helpApplicationBarButton.Text = AppResources.ApplicationBarButtonHelpText;
            helpApplicationBarButton.Click += new EventHandler(HelpButton_Click);
            ApplicationBar.Buttons.Add(helpApplicationBarButton);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
 
            string cameraFlashModeSettingValue;
            // A missing key or an unrecognised stored value selects flash off.
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("CameraFlashMode", out cameraFlashModeSettingValue))
            {
                switch (cameraFlashModeSettingValue)
                {
                    case "OFF":
                        CameraFlashModeListPicker.SelectedIndex = CAMERA_FLASH_OFF;
                        break;
                    case "ON":
                        CameraFlashModeListPicker.SelectedIndex = CAMERA_FLASH_ON;
                        break;
                    case "AUTO":
                        CameraFlashModeListPicker.SelectedIndex = CAMERA_FLASH_AUTO;
                        break;
                    default:
                        CameraFlashModeListPicker.SelectedIndex = CAMERA_FLASH_OFF;
                        break;
                }
            }
            else
            {
                CameraFlashModeListPicker.SelectedIndex = CAMERA_FLASH_OFF;
            }

            string cameraShutterSoundSettingValue;
            // A missing key or an unrecognised stored value selects shutter sound on.
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("CameraShutterSound", out cameraShutterSoundSettingValue))
            {
                switch (cameraShutterSoundSettingValue)
                {
                    case "ON":
                        CameraShutterSoundListPicker.SelectedIndex = CAMERA_SHUTTER_ON;
                        break;
                    case "OFF":
                        CameraShutterSoundListPicker.SelectedIndex = CAMERA_SHUTTER_OFF;
                        break;
                    default:
                        CameraShutterSoundListPicker.SelectedIndex = CAMERA_SHUTTER_ON;
                        break;
                }
            }
            else
            {
                CameraShutterSoundListPicker.SelectedIndex = CAMERA_SHUTTER_ON;
            }
        }
 
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
 
            // Values are written on every departure, including to the help page, so defaults
            // chosen on arrival are stored even when nothing was changed. An index outside the
            // cases, such as -1 for no selection, leaves the stored value as it was.
            switch (CameraFlashModeListPicker.SelectedIndex)
            {
                case CAMERA_FLASH_OFF:
                    IsolatedStorageSettings.ApplicationSettings["CameraFlashMode"] = "OFF";
                    break;
                case CAMERA_FLASH_ON:
                    IsolatedStorageSettings.ApplicationSettings["CameraFlashMode"] = "ON";
                    break;
                case CAMERA_FLASH_AUTO:
                    IsolatedStorageSettings.ApplicationSettings["CameraFlashMode"] = "AUTO";
                    break;
            }

            switch (CameraShutterSoundListPicker.SelectedIndex)
            {
                case CAMERA_SHUTTER_ON:
                    IsolatedStorageSettings.ApplicationSettings["CameraShutterSound"] = "ON";
                    break;
                case CAMERA_SHUTTER_OFF:
                    IsolatedStorageSettings.ApplicationSettings["CameraShutterSound"] = "OFF";
                    break;
            }
 
            // Save writes the updated values to isolated storage right away.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Navigating to help raises OnNavigatingFrom first, which stores the current choices.
            NavigationService.Navigate(new Uri("/HelpPage.xaml", UriKind.Relative));
        }
    }
}
