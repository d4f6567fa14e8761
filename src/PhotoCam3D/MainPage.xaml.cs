/*
 * Turns two same-sized photos left in isolated storage into four 3D views, and saves the one on
 * screen to the media library. On arrival at the page, the two JPEGs are decoded and deleted, and
 * their pixel arrays go to a background worker. The worker builds raw pixel arrays for a color
 * anaglyph, a gray anaglyph and two side-by-side stereograms. The completion handler, back on the
 * UI thread, wraps these arrays in bitmaps kept in four fields and shows them. The capture and
 * save buttons do nothing while the worker is busy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;

namespace PhotoCam3D
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// The four generated results. Each stays null until a generation run completes without
        /// error, and each later successful run replaces all four.
        /// </summary>
        private WriteableBitmap colorAnaglyphBitmap;
        private WriteableBitmap blackWhiteAnaglyphBitmap;
        private WriteableBitmap parallelStereogramBitmap;
        private WriteableBitmap crossStereogramBitmap;

        /// <summary>
        /// A single worker serves every run, and its IsBusy flag gates the capture and save
        /// buttons.
        /// </summary>
        private BackgroundWorker image3DGeneratorWorker;

        /// <summary>
        /// Shown from the save button only when the app reports trial mode.
        /// </summary>
        private MarketplaceDetailTask marketplaceDetailTask;

        public MainPage()
        {
            InitializeComponent();

            //Generated bitmaps
            colorAnaglyphBitmap = null;
            blackWhiteAnaglyphBitmap = null;
            parallelStereogramBitmap = null;
            crossStereogramBitmap = null;
 
            //Background worker
            image3DGeneratorWorker = new BackgroundWorker();
            // The handlers are attached once here. DoWork runs on a pool thread.
            // RunWorkerCompleted is raised back on the UI thread, because RunWorkerAsync is called
            // from the UI thread in OnNavigatedTo.
            image3DGeneratorWorker.DoWork += new DoWorkEventHandler(image3DGeneratorWorker_DoWork);
            image3DGeneratorWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(image3DGeneratorWorker_RunWorkerCompleted);

            marketplaceDetailTask = new MarketplaceDetailTask();

            // The application bar buttons are added in code, in the order capture, save, settings,
            // help, and each icon path is relative to the app package.
            ApplicationBarIconButton captureApplicationBarButton = new ApplicationBarIconButton(new Uri("/Images/capture.png", UriKind.Relative));
            captureApplicationBarButton.Text = AppResources.ApplicationBarButtonCaptureText;
            captureApplicationBarButton.Click += new EventHandler(CaptureButton_Click);
            ApplicationBar.Buttons.Add(captureApplicationBarButton);

            ApplicationBarIconButton saveApplicationBarButton = new ApplicationBarIconButton(new Uri("/Images/save.png", UriKind.Relative));
            saveApplicationBarButton.Text = AppResources.ApplicationBarButtonSaveText;
            saveApplicationBarButton.Click += new EventHandler(SaveButton_Click);
            ApplicationBar.Buttons.Add(saveApplicationBarButton);

            ApplicationBarIconButton settingsApplicationBarButton = new ApplicationBarIconButton(new Uri("/Images/settings.png", UriKind.Relative));
            settingsApplicationBarButton.Text = AppResources.ApplicationBarButtonSettingsText;
            settingsApplicationBarButton.Click += new EventHandler(SettingsButton_Click);
            ApplicationBar.Buttons.Add(settingsApplicationBarButton);

            ApplicationBarIconButton helpApplicationBarButton = new ApplicationBarIconButton(new Uri("/Images/help.png", UriKind.Relative));
            helpApplicationBarButton.Text = AppResources.ApplicationBarButtonHelpText;
            helpApplicationBarButton.Click += new EventHandler(HelpButton_Click);
            ApplicationBar.Buttons.Add(helpApplicationBarButton);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            try
            {
                // Both start null, so a missing file leaves its bitmap null and the generation
                // check below fails.
                WriteableBitmap firstBitmap = null;
                WriteableBitmap secondBitmap = null;

                using (IsolatedStorageFile isolatedStorageRootFolder = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string firstFileName = "first.jpg";
                    string secondFileName = "second.jpg";

                    // Each source file is consumed by deleting it right after decoding, so coming
                    // back from settings or help finds no files and keeps the images already
                    // shown. If DecodeJpeg throws, the delete is skipped, the file stays, and the
                    // outer catch reports the error.
                    if (isolatedStorageRootFolder.FileExists(firstFileName))
                    {
                        using (IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageRootFolder.OpenFile(firstFileName, FileMode.Open, FileAccess.Read))
                        {
                            firstBitmap = Microsoft.Phone.PictureDecoder.DecodeJpeg(isolatedStorageFileStream);
                        }
                        isolatedStorageRootFolder.DeleteFile(firstFileName);
                    }

                    if (isolatedStorageRootFolder.FileExists(secondFileName))
                    {
                        using (IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageRootFolder.OpenFile(secondFileName, FileMode.Open, FileAccess.Read))
                        {
                            secondBitmap = Microsoft.Phone.PictureDecoder.DecodeJpeg(isolatedStorageFileStream);
                        }
                        isolatedStorageRootFolder.DeleteFile(secondFileName);
                    }
                }

                // Generation needs both photos with equal width and height, because the worker
                // indexes both pixel arrays with the same offsets. For example, a 640x480 and a
                // 480x640 pair is skipped, and the previous results stay on screen. If only one
                // file existed, it has still been deleted above.
                if (firstBitmap != null && secondBitmap != null && firstBitmap.PixelWidth == secondBitmap.PixelWidth && firstBitmap.PixelHeight == secondBitmap.PixelHeight)
                {
                    GenTaskData genTaskData = new GenTaskData();

                    genTaskData.width = firstBitmap.PixelWidth;
                    genTaskData.height = firstBitmap.PixelHeight;
                    // Only plain int arrays cross to the worker thread, while the decoded bitmaps
                    // stay on the UI thread.
                    genTaskData.first_bitmap_pixels = firstBitmap.Pixels;
                    genTaskData.second_bitmap_pixels = secondBitmap.Pixels;

                    try
                    {
                        // The progress bars are shown only after RunWorkerAsync returns. A start
                        // that throws, for example when a run is still busy, leaves them hidden.
                        image3DGeneratorWorker.RunWorkerAsync(genTaskData);

                        ColorAnaglyphProgressBar.Visibility = Visibility.Visible;
                        BlackWhiteAnaglyphProgressBar.Visibility = Visibility.Visible;
                        ParallelStereogramProgressBar.Visibility = Visibility.Visible;
                        CrossStereogramProgressBar.Visibility = Visibility.Visible;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                // The error box is posted through a pool thread onto the UI dispatcher, so it
                // appears after this handler has returned rather than during navigation.
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object stateInfo)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(AppResources.MessageBoxMessageImageOpenError + " " + ex.Message.ToString(), AppResources.MessageBoxHeaderError, MessageBoxButton.OK);
                    });
                }));
            }
        }

        /// <summary>
        /// Runs on a pool thread and touches only int arrays, no UI objects. Each pixel is a 32-bit
        /// ARGB int, and on little-endian hardware BitConverter.GetBytes returns it as blue, green,
        /// red and alpha in bytes 0 to 3.
        /// </summary>
        private void image3DGeneratorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int width = (e.Argument as GenTaskData).width;
            int height = (e.Argument as GenTaskData).height;
            int[] firstBitmapPixels = (e.Argument as GenTaskData).first_bitmap_pixels;
            int[] secondBitmapPixels = (e.Argument as GenTaskData).second_bitmap_pixels;

            //Full color anaglyph pixel generator

            int[] colorAnaglyphPixels = firstBitmapPixels.Clone() as int[];

            // The clone only supplies an array of the right length, and every element is
            // overwritten. Red comes from the second photo, while alpha, green and blue come from
            // the first. For example, a first pixel 0xFF102030 and a second pixel 0xFFA0B0C0 give
            // 0xFFA02030.
            for (int i = 0; i < colorAnaglyphPixels.Length; i++)
            {
                byte[] firstPixelBytes = BitConverter.GetBytes(firstBitmapPixels[i]);
                byte[] secondPixelBytes = BitConverter.GetBytes(secondBitmapPixels[i]);

                colorAnaglyphPixels[i] = (firstPixelBytes[3] << 24) | (secondPixelBytes[2] << 16) | (firstPixelBytes[1] << 8) | firstPixelBytes[0];
            }

            //Gray anaglyph pixel generator

            int[] blackWhiteAnaglyphPixels = firstBitmapPixels.Clone() as int[];

            for (int i = 0; i < blackWhiteAnaglyphPixels.Length; i++)
            {
                byte[] firstPixelBytes = BitConverter.GetBytes(firstBitmapPixels[i]);
                byte[] secondPixelBytes = BitConverter.GetBytes(secondBitmapPixels[i]);

                // Gray is a weighted sum with weights 11, 16 and 5 for red, green and blue,
                // divided by 32. The weights add up to the divisor, so white stays white: (255*11
                // + 255*16 + 255*5) / 32 = 8160 / 32 = 255. The result never exceeds 255 before
                // the byte cast.
                byte firstPixelGrayComponent = (byte)((firstPixelBytes[2] * 11 + firstPixelBytes[1] * 16 + firstPixelBytes[0] * 5) / 32);
                byte secondPixelGrayComponent = (byte)((secondPixelBytes[2] * 11 + secondPixelBytes[1] * 16 + secondPixelBytes[0] * 5) / 32);

                // The second photo's gray fills red, and the first photo's gray fills green and
                // blue, giving a red-cyan pair in gray tones with the first photo's alpha.
                blackWhiteAnaglyphPixels[i] = (firstPixelBytes[3] << 24) | (secondPixelGrayComponent << 16) | (firstPixelGrayComponent << 8) | firstPixelGrayComponent;
            }

            //Parallel stereogram pixel generator (images side by side)

            int[] parallelStereogramPixels = new int[firstBitmapPixels.Length * 2];

            // The output has rows of 2*width pixels. For output index i, the row is i / (2*width)
            // and the column is i % (2*width). Columns below width copy the second photo, and the
            // rest copy the first photo shifted left by width. For example, with width 4 and i =
            // 13, row 1 and column 5 read first[4 + 5 - 4] = first[5].
            for (int i = 0; i < parallelStereogramPixels.Length; i++)
            {
                if ((i % (width * 2)) < width)
                {
                    parallelStereogramPixels[i] = secondBitmapPixels[width * (i / (width * 2)) + (i % (width * 2))];
                }
                else
                {
                    parallelStereogramPixels[i] = firstBitmapPixels[width * (i / (width * 2)) + (i % (width * 2)) - width];
                }
            }

            //Cross stereogram pixel generator (images side by side inverted order)

            int[] crossStereogramPixels = new int[firstBitmapPixels.Length * 2];

            // Same indexing as the parallel view with the photos swapped: the first photo fills
            // the left half of each row and the second photo the right half.
            for (int i = 0; i < crossStereogramPixels.Length; i++)
            {
                if ((i % (width * 2)) < width)
                {
                    crossStereogramPixels[i] = firstBitmapPixels[width * (i / (width * 2)) + (i % (width * 2))];
                }
                else
                {
                    crossStereogramPixels[i] = secondBitmapPixels[width * (i / (width * 2)) + (i % (width * 2)) - width];
                }
            }

            GenTaskResult genTaskResult = new GenTaskResult();

            genTaskResult.anaglyph_width = width;
            genTaskResult.anaglyph_height = height;
            genTaskResult.color_anaglyph_pixels = colorAnaglyphPixels;
            genTaskResult.black_white_anaglyph_pixels = blackWhiteAnaglyphPixels;

            // Stereograms are twice as wide as a source photo at the same height, while anaglyphs
            // keep the source size.
            genTaskResult.stereogram_width = width * 2;
            genTaskResult.stereogram_height = height;
            genTaskResult.parallel_stereogram_pixels = parallelStereogramPixels;
            genTaskResult.cross_stereogram_pixels = crossStereogramPixels;

            e.Result = genTaskResult;
        }

        /// <summary>
        /// Raised on the UI thread, so it can create the WriteableBitmaps, which DoWork, running on
        /// a pool thread, cannot. The progress bars are hidden on every outcome. e.Result is read
        /// only when the run neither failed nor was cancelled, since reading it after an error
        /// throws. A failed run leaves the previous bitmaps in place.
        /// </summary>
        private void image3DGeneratorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ColorAnaglyphProgressBar.Visibility = Visibility.Collapsed;
            BlackWhiteAnaglyphProgressBar.Visibility = Visibility.Collapsed;
            ParallelStereogramProgressBar.Visibility = Visibility.Collapsed;
            CrossStereogramProgressBar.Visibility = Visibility.Collapsed;

            if (!e.Cancelled && e.Error == null)
            {
                // Each bitmap is allocated at the size the worker reported. It is then filled by
                // copying a whole array whose length is exactly that width times that height.
                colorAnaglyphBitmap = new WriteableBitmap((e.Result as GenTaskResult).anaglyph_width, (e.Result as GenTaskResult).anaglyph_height);
                (e.Result as GenTaskResult).color_anaglyph_pixels.CopyTo(colorAnaglyphBitmap.Pixels, 0);

                blackWhiteAnaglyphBitmap = new WriteableBitmap((e.Result as GenTaskResult).anaglyph_width, (e.Result as GenTaskResult).anaglyph_height);
                (e.Result as GenTaskResult).black_white_anaglyph_pixels.CopyTo(blackWhiteAnaglyphBitmap.Pixels, 0);

                parallelStereogramBitmap = new WriteableBitmap((e.Result as GenTaskResult).stereogram_width, (e.Result as GenTaskResult).stereogram_height);
                (e.Result as GenTaskResult).parallel_stereogram_pixels.CopyTo(parallelStereogramBitmap.Pixels, 0);

                crossStereogramBitmap = new WriteableBitmap((e.Result as GenTaskResult).stereogram_width, (e.Result as GenTaskResult).stereogram_height);
                (e.Result as GenTaskResult).cross_stereogram_pixels.CopyTo(crossStereogramBitmap.Pixels, 0);

                ColorAnaglyphImage.Source = colorAnaglyphBitmap;
                BlackWhiteAnaglyphImage.Source = blackWhiteAnaglyphBitmap;
                ParallelStereogramImage.Source = parallelStereogramBitmap;
                CrossStereogramImage.Source = crossStereogramBitmap;
            }
        }

        private void CaptureButton_Click(object sender, EventArgs e)
        {
            // Leaving for the camera page is blocked while a run is still busy, so a new pair of
            // photos cannot arrive during generation.
            if(!image3DGeneratorWorker.IsBusy)
            {
                NavigationService.Navigate(new Uri("/CameraPage.xaml", UriKind.Relative));
            }
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (!image3DGeneratorWorker.IsBusy)
            {
                WriteableBitmap generatedBitmap = null;

                // The saved image is the one for the pivot item on screen. That bitmap is null
                // until a run has completed, and then the click does nothing.
                if (MainPagePivot.SelectedItem == ColorAnaglyphPivotItem)
                {
                    generatedBitmap = colorAnaglyphBitmap;
                }
                else if (MainPagePivot.SelectedItem == BlackWhiteAnaglyphPivotItem)
                {
                    generatedBitmap = blackWhiteAnaglyphBitmap;
                }
                else if (MainPagePivot.SelectedItem == ParallelStereogramPivotItem)
                {
                    generatedBitmap = parallelStereogramBitmap;
                }
                else if (MainPagePivot.SelectedItem == CrossStereogramPivotItem)
                {
                    generatedBitmap = crossStereogramBitmap;
                }

                if (generatedBitmap != null)
                {
                    // Trial mode never saves. It only asks whether to open the marketplace details
                    // page, and OK opens it, with any failure reported in a message box.
                    if (((Application.Current as App).TrialMode))
                    {
                        MessageBoxResult trialVersionMessageBoxResult = MessageBox.Show(AppResources.MessageBoxMessageTrialVersionQuestion, AppResources.MessageBoxHeaderInfo, MessageBoxButton.OKCancel);

                        if (trialVersionMessageBoxResult == MessageBoxResult.OK)
                        {
                            try
                            {
                                marketplaceDetailTask.Show();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(AppResources.MessageBoxMessageMarketplaceOpenError + " " + ex.Message.ToString(), AppResources.MessageBoxHeaderError, MessageBoxButton.OK);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            using (IsolatedStorageFile isolatedStorageRootFolder = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                string tempPhotoFileName = "image.jpg";

                                // A temporary file left behind by an earlier save that threw is
                                // removed first, so CreateFile starts from an empty file.
                                if (isolatedStorageRootFolder.FileExists(tempPhotoFileName))
                                {
                                    isolatedStorageRootFolder.DeleteFile(tempPhotoFileName);
                                }

                                using (IsolatedStorageFileStream isolatedStorageTempPhotoJpgFileStream = isolatedStorageRootFolder.CreateFile(tempPhotoFileName))
                                {
                                    // The JPEG is written at the bitmap's full size, orientation 0
                                    // and quality 100. The file is then reopened for reading, so
                                    // SavePicture gets a stream positioned at its start.
                                    generatedBitmap.SaveJpeg(isolatedStorageTempPhotoJpgFileStream, generatedBitmap.PixelWidth, generatedBitmap.PixelHeight, 0, 100);
                                }

                                using (IsolatedStorageFileStream isolatedStorageTempPhotoJpgFileStream = isolatedStorageRootFolder.OpenFile(tempPhotoFileName, FileMode.Open, FileAccess.Read))
                                {
                                    using (MediaLibrary mediaLibrary = new MediaLibrary())
                                    {
                                        mediaLibrary.SavePicture(tempPhotoFileName, isolatedStorageTempPhotoJpgFileStream);
                                    }
                                }

                                // Reached only when both writing and saving succeeded. On any
                                // exception the temporary file stays until the next save removes
                                // it.
                                isolatedStorageRootFolder.DeleteFile(tempPhotoFileName);
                            }

                            MessageBox.Show(AppResources.MessageBoxMessageImageSavedInfo, AppResources.MessageBoxHeaderInfo, MessageBoxButton.OK);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(AppResources.MessageBoxMessageImageSaveError + " " + ex.Message.ToString(), AppResources.MessageBoxHeaderError, MessageBoxButton.OK);
                        }
                    }
                }
            }
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            // Settings and help are not gated by IsBusy, so they stay reachable during a run.
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/HelpPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Input to DoWork: the shared size of both photos and their pixel arrays in row-major
        /// order, each width*height long.
        /// </summary>
        private class GenTaskData
        {
            public int width = 0;
            public int height = 0;
            public int[] first_bitmap_pixels = null;
            public int[] second_bitmap_pixels = null;
        }

        /// <summary>
        /// Output of DoWork: the anaglyph arrays are width*height long and the stereogram arrays
        /// twice that, each matching the size stored beside it.
        /// </summary>
        private class GenTaskResult
        {
            public int anaglyph_width = 0;
            public int anaglyph_height = 0;
            public int[] color_anaglyph_pixels = null;
            public int[] black_white_anaglyph_pixels = null;
            public int stereogram_width = 0;
            public int stereogram_height = 0;
            public int[] parallel_stereogram_pixels = null;
            public int[] cross_stereogram_pixels = null;
        }
    }
}
