// Stand-in of the phone's services as PhotoCam3D calls them: device properties (Microsoft.Phone.Info), the
// Marketplace (Microsoft.Phone.Tasks; there is no store here) and the licence (Microsoft.Phone.Marketplace), which
// answers trial (unpaid) always, unless a test's own call sets a full licence.
using System;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            if (propertyName == "ApplicationWorkingSetLimit") { return WindowsPhone.Phone.ApplicationWorkingSetLimit; }
            throw new ArgumentOutOfRangeException(nameof(propertyName), propertyName + " is not a device property here.");
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("Marketplace: the page of " + System.Windows.Application.Current.GetType().Assembly.GetName().Name + " opens (no store here)");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        /// <summary>Set only by a test's own call (the tests' assembly sees it); nothing else passes the trial.</summary>
        internal static bool FullLicense { get; set; }

        public bool IsTrial() { return !FullLicense; }
    }
}
