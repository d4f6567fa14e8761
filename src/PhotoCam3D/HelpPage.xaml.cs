/*
 * Copies the bundled help page and its images from the app package into isolated storage each time
 * the page is built, then shows the culture-specific help page, or the default one, in the web
 * browser. Navigation relies on the constructor's copy having already run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Resources;
using System.Globalization;

namespace PhotoCam3D
{
    public partial class HelpPage : PhoneApplicationPage
    {
        /// <summary>
        /// Each entry serves as both the package resource path and the isolated-storage path, with
        /// "/" as the separator.
        /// </summary>
        private static string[] HELP_FILES = { "Help/help.html", "Help/help.de-DE.html", "Help/help.fr-FR.html", "Help/help.ru-RU.html", "Help/photo_process.png", "Help/photo_good.png", "Help/photo_bad.png", "Help/capture_button.png", "Help/save_button.png" };

        public HelpPage()
        {
            InitializeComponent();
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    for (int i = 0; i < HELP_FILES.Length; i++)
                    {
                        // Create directory if not exist
                        string dir = string.Empty;
                        // For "Help/help.html" this gives {"Help", "help.html"}, and the loop
                        // creates only "Help" because the last part is the file name.
                        string[] sa = HELP_FILES[i].Split("/".ToCharArray());
                        for (int j = 0; j < sa.Length - 1; j++)
                        {
                            dir = Path.Combine(dir, sa[j]);
                            isoStore.CreateDirectory(dir);
                        }

                        // Deleting first means each copy is rewritten with the packaged content.
                        if (isoStore.FileExists(HELP_FILES[i])) { isoStore.DeleteFile(HELP_FILES[i]); }

                        StreamResourceInfo fileResourceInfo = Application.GetResourceStream(new Uri(HELP_FILES[i], UriKind.Relative));
                        using (BinaryReader sr = new BinaryReader(fileResourceInfo.Stream))
                        {
                            // The whole resource is read in one call, sized by the stream's
                            // length.
                            byte[] data = sr.ReadBytes((int)fileResourceInfo.Stream.Length);
                            using (BinaryWriter sw = new BinaryWriter(isoStore.CreateFile(HELP_FILES[i])))
                            {
                                sw.Write(data);
                            }
                        }
                    }
                }
            }
            catch (Exception) { /* do nothing */ }
        }


        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string source = "Help/help.html";
            // The culture "de-DE" gives "Help/help.de-DE.html", which is in the copy list; any
            // culture without a copied file keeps the default page.
            string localizedSource = string.Format("Help/help.{0}.html", CultureInfo.CurrentCulture.Name);
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStore.FileExists(localizedSource)) { source = localizedSource; }
                }
            }
            catch (Exception) { /* do nothing */ }
            HelpWebBrowser.Navigate(new Uri(source, UriKind.Relative));
        }
    }
}
