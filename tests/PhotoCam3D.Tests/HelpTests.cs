/*
 * Checks that help follows the current culture: German gets its own page, and Spanish falls back
 * to the English one.
 */
using System.Globalization;
using Microsoft.Phone.Controls;
using Xunit;

namespace PhotoCam3D.Tests
{
    public class HelpTests : PhoneTest
    {
        [Theory]
        [InlineData("de-DE", "Help/help.de-DE.html", "Die beiden Fotos aufnehmen")]
        [InlineData("es-ES", "Help/help.html", "Taking the two photos")]
        public void HelpShowsThePageInTheReadersLanguageOrInEnglish(string culture, string page, string text)
        {
            // The culture is restored in finally so that it does not carry into later tests on
            // this thread, even when an assertion fails.
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                var phone = Launch();
                phone.Tap("Help");

                var browser = (WebBrowser)phone.Page.FindName("HelpWebBrowser");
                Assert.Equal(page, browser.Source.OriginalString);
                Assert.Contains(text, phone.Screen());
            }
            finally { CultureInfo.CurrentCulture = before; }
        }
    }
}
