/*
 * Checks the Save button with two 64x32 shots already in the store. In the trial it asks about
 * buying; with a full licence it writes the chosen picture into the pictures folder.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using Microsoft.Phone.Marketplace;
using Xunit;

namespace PhotoCam3D.Tests
{
    public class SaveTests : PhoneTest
    {
        private static void TwoShotsTaken()
        {
            WriteToStore("first.jpg", 64, 32, (x, y) => 0xFA1414);
            WriteToStore("second.jpg", 64, 32, (x, y) => 0x14FA14);
        }

        [Fact]
        public void InTheTrialSaveOffersTheMarketplace()
        {
            TwoShotsTaken();
            // There is one answer per message box: the first Save gets ok and opens the
            // Marketplace page, and the second gets cancel.
            var phone = Launch("ok\ncancel\n");

            phone.Tap("Save");
            Assert.Contains(AppResources.MessageBoxMessageTrialVersionQuestion, Output.ToString());
            Assert.Contains("Marketplace: the page of PhotoCam3D opens", Output.ToString());

            // The output is cleared so that the second round's assertions see only its own output.
            Output.GetStringBuilder().Clear();
            phone.Tap("Save");
            Assert.Contains(AppResources.MessageBoxMessageTrialVersionQuestion, Output.ToString());
            Assert.DoesNotContain("Marketplace: the page", Output.ToString());
        }

        [Fact]
        public void WithAFullLicenseSaveKeepsTheChosenPictureInThePictures()
        {
            TwoShotsTaken();
            LicenseInformation.FullLicense = true;
            var phone = Launch();

            // Index 2 is the parallel stereogram in the pivot order, so the saved picture is the
            // two 64x32 shots side by side, 128x32.
            phone.SelectPivot(2);
            phone.Tap("Save");

            Assert.Contains(AppResources.MessageBoxMessageImageSavedInfo, Output.ToString());
            using (Stream file = File.OpenRead(Path.Combine(Folder, "pictures", "image.jpg")))
            {
                WriteableBitmap saved = PictureDecoder.DecodeJpeg(file);
                Assert.Equal((128, 32), (saved.PixelWidth, saved.PixelHeight));
            }
        }

        [Fact]
        public void BeforeAnyPictureIsMadeSaveDoesNothing()
        {
            var phone = Launch();

            phone.Tap("Save");

            // With an empty store nothing at all is printed, not even a message box.
            Assert.Equal("", Output.ToString());
        }
    }
}
