using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Marketplace;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoCam3D.Tests
{
    /// <summary>Each test starts on a phone with an empty isolated store, no camera, and its own output.</summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Console output goes to this writer, so tests read the app's camera, sound and message
        /// box lines from here.
        /// </summary>
        protected readonly StringWriter Output = new StringWriter();
        /// <summary>
        /// Each test gets a fresh temp folder, and Dispose deletes it with all its contents.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("photocam3d").FullName;
        private readonly TextWriter console = Console.Out;

        protected PhoneTest()
        {
            // Console, the Phone statics, the store and the licence are process-wide, which is why
            // the assembly turns off test parallelization; each test resets them here.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) { store.Remove(); }
            Console.SetOut(Output);
            // Null means no camera until GiveCameraPictures sets a folder.
            Phone.CameraFolder = null;
            Phone.PicturesFolder = Path.Combine(Folder, "pictures");
            Phone.ApplicationWorkingSetLimit = 1L << 30;
        }

        /// <summary>Starts the app; the answers are what the user says to message boxes, one a line.</summary>
        protected static Phone Launch(string answers = "")
        {
            // Message box answers are read from Console.In, one line each; the empty default gives
            // none.
            Console.SetIn(new StringReader(answers));
            return Phone.Launch(typeof(App));
        }

        /// <summary>Writes a JPEG whose pixel at (x, y) is color(x, y), as 0xRRGGBB.</summary>
        protected static void WriteJpeg(Stream target, int width, int height, Func<int, int, int> color)
        {
            var bitmap = new WriteableBitmap(width, height);
            // Pixels run row by row, so i % width is x and i / width is y. 0xFF000000 adds full
            // alpha, and unchecked is needed because it exceeds int.MaxValue.
            for (int i = 0; i < bitmap.Pixels.Length; i++) { bitmap.Pixels[i] = unchecked((int)0xFF000000) | color(i % width, i / width); }
            bitmap.SaveJpeg(target, width, height, 0, 100);
        }

        /// <summary>Gives the phone a camera whose pictures are 1.jpg to count.jpg.</summary>
        protected void GiveCameraPictures(int count, int width, int height, Func<int, int, int> color)
        {
            Phone.CameraFolder = Path.Combine(Folder, "camera");
            Directory.CreateDirectory(Phone.CameraFolder);
            for (int i = 1; i <= count; i++)
            {
                using (Stream file = File.Create(Path.Combine(Phone.CameraFolder, i + ".jpg"))) { WriteJpeg(file, width, height, color); }
            }
        }

        protected static void WriteToStore(string name, int width, int height, Func<int, int, int> color)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.CreateFile(name)) { WriteJpeg(file, width, height, color); }
        }

        protected static WriteableBitmap Shown(Phone phone, string image)
        {
            return (WriteableBitmap)((Image)phone.Page.FindName(image)).Source;
        }

        /// <summary>The pixel's colour, within what JPEG may change.</summary>
        protected static void AssertColor(int expected, int pixel)
        {
            for (int shift = 0; shift <= 16; shift += 8)
            {
                // Checks the blue, green and red bytes (shifts 0, 8 and 16) but not alpha, each
                // within 12. An expected 0x14 = 20 accepts 8 to 32.
                Assert.InRange((pixel >> shift) & 255, ((expected >> shift) & 255) - 12, ((expected >> shift) & 255) + 12);
            }
        }

        public void Dispose()
        {
            // Undoes what the constructor and the tests change.
            Console.SetOut(console);
            LicenseInformation.FullLicense = false;
            Directory.Delete(Folder, true);
        }
    }
}
