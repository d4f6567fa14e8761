/*
 * Keeps the XNA FrameworkDispatcher pumped from the Silverlight UI thread while the application
 * service runs, by calling Update on each tick of a DispatcherTimer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework;

namespace PhotoCam3D
{
    public class XNAFrameworkDispatcherService : IApplicationService
    {
        private DispatcherTimer frameworkDispatcherTimer;

        public XNAFrameworkDispatcherService()
        {
            frameworkDispatcherTimer = new DispatcherTimer();
            // 333,333 ticks of 100 ns is about 33.3 ms, roughly 30 updates per second. Update is
            // also called once below, before the timer starts.
            frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333);
            frameworkDispatcherTimer.Tick += frameworkDispatcherTimer_Tick;
            FrameworkDispatcher.Update();
        }

        private void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            frameworkDispatcherTimer.Start();
        }

        void IApplicationService.StopService()
        {
            frameworkDispatcherTimer.Stop();
        }
    }
}
