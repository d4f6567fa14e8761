/*
 * Checks the pictures that the main page builds from first.jpg and second.jpg in the isolated
 * store, sampling row 16 within JPEG tolerance.
 */
using System.IO.IsolatedStorage;
using Xunit;

namespace PhotoCam3D.Tests
{
    public class ImagesTests : PhoneTest
    {
        // The first picture: red on the left, blue on the right; the second (the left eye's): green, then yellow.
        private const int Red = 0xFA1414, Blue = 0x1414FA, Green = 0x14FA14, Yellow = 0xFAFA14;

        [Fact]
        public void TheMainPageMakesTheFourPicturesFromTheTwoShots()
        {
            WriteToStore("first.jpg", 64, 32, (x, y) => x < 32 ? Red : Blue);
            WriteToStore("second.jpg", 64, 32, (x, y) => x < 32 ? Green : Yellow);
            var phone = Launch();

            var color = Shown(phone, "ColorAnaglyphImage");
            Assert.Equal((64, 32), (color.PixelWidth, color.PixelHeight));
            // Pixel 16*64+16 is row 16, column 16. There the red channel comes from the second
            // picture's green (0x14) and the green and blue channels from the first picture's red
            // (0x14, 0x14). On the right, yellow's 0xFA and blue's 0x14 and 0xFA give 0xFA14FA.
            AssertColor(0x141414, color.Pixels[16 * 64 + 16]);
            AssertColor(0xFA14FA, color.Pixels[16 * 64 + 48]);

            // Grey = (11 red + 16 green + 5 blue) / 32: the second's grey in red, the first's in green and blue.
            var blackWhite = Shown(phone, "BlackWhiteAnaglyphImage");
            // Green 20,250,20 gives 4320/32 = 135 = 0x87, and red 250,20,20 gives 3170/32 = 99 =
            // 0x63.
            AssertColor(0x876363, blackWhite.Pixels[16 * 64 + 16]);
            AssertColor(0xD63737, blackWhite.Pixels[16 * 64 + 48]);

            var parallel = Shown(phone, "ParallelStereogramImage");
            var cross = Shown(phone, "CrossStereogramImage");
            // Each stereogram puts two 64-wide pictures side by side. Column 16+32*block is the
            // middle of each 32-wide block.
            Assert.Equal((128, 32), (parallel.PixelWidth, parallel.PixelHeight));
            int[] parallelBlocks = { Green, Yellow, Red, Blue }, crossBlocks = { Red, Blue, Green, Yellow };
            for (int block = 0; block < 4; block++)
            {
                AssertColor(parallelBlocks[block], parallel.Pixels[16 * 128 + 16 + 32 * block]);
                AssertColor(crossBlocks[block], cross.Pixels[16 * 128 + 16 + 32 * block]);
            }
        }

        [Fact]
        public void PicturesOfTwoSizesMakeNothingAndAreDeleted()
        {
            WriteToStore("first.jpg", 64, 32, (x, y) => Red);
            WriteToStore("second.jpg", 32, 32, (x, y) => Green);
            var phone = Launch();

            // Mismatched sizes are expected to leave no picture, no progress bar and no JPEG in
            // the store.
            Assert.Null(Shown(phone, "ColorAnaglyphImage"));
            Assert.DoesNotContain("progress bar", phone.Screen());
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.Empty(store.GetFileNames("*.jpg"));
            }
        }
    }
}
