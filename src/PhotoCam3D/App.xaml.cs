using System;
using System.Resources;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;

namespace PhotoCam3D
{
    public partial class App : Application
    {
        /// <summary>
        /// Starts as true, so the app counts as a trial until Launching or Activated has read the
        /// license.
        /// </summary>
        public Boolean TrialMode { get { return this.trialMode; } }
        private Boolean trialMode = true;

        public PhoneApplicationFrame RootFrame { get; private set; }

        // Constructor
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphical profiling information while debugging.
            if (Debugger.IsAttached) 
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            LicenseInformation licenseInformation = new LicenseInformation();
            // Read on every launch, because each launch starts from the default of true.
            this.trialMode = licenseInformation.IsTrial();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            LicenseInformation licenseInformation = new LicenseInformation();
            // Read again on activation: after tombstoning a new App instance starts with the
            // default, and the license may have changed while the app was away.
            this.trialMode = licenseInformation.IsTrial();
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Only breaks when a debugger is attached; e.Handled is never set here, so the exception
        /// still counts as unhandled.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            // Guards against building a second frame and attaching the handlers twice.
            if (phoneApplicationInitialized)
            {
                return;
            }

            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The frame becomes the visual root only after the first navigation, so no empty frame
            // is shown before the start page is ready.
            if (RootVisual != RootFrame)
            {
                RootVisual = RootFrame;
            }

            // Detached so this setup runs once, not on every later navigation.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
