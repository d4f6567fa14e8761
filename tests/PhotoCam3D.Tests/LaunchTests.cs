/*
 * Checks the launch screen for a trial and for a full licence: the main page, its pivot title, the
 * four headers and four app bar buttons in order, and TrialMode as the opposite of the licence
 * flag.
 */
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Xunit;

namespace PhotoCam3D.Tests
{
    public class LaunchTests : PhoneTest
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LaunchShowsTheMainPageAndChecksTheLicence(bool fullLicense)
        {
            // This is set before Launch, and the base Dispose sets it back to false.
            LicenseInformation.FullLicense = fullLicense;
            var phone = Launch();

            Assert.IsType<MainPage>(phone.Page);
            var pivot = (Pivot)phone.Page.FindName("MainPagePivot");
            Assert.Equal(AppResources.ApplicationTitle, pivot.Title);
            Assert.Equal(new[] { AppResources.MainPagePivotItemColorAnaglyphHeader, AppResources.MainPagePivotItemBlackWhiteAnaglyphHeader,
                                 AppResources.MainPagePivotItemParallelStereogramHeader, AppResources.MainPagePivotItemCrossStereogramHeader },
                         pivot.Items.Cast<PivotItem>().Select(i => i.Header));
            Assert.Equal(new[] { "Capture", "Save", "Settings", "Help" },
                         phone.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => b.Text));
            Assert.Equal(!fullLicense, ((App)phone.App).TrialMode);
        }
    }
}
