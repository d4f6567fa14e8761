// Stand-in of the XNA parts that PhotoCam3D calls: FrameworkDispatcher, SoundEffect (PCM WAVE; playing prints a
// line with the sound's length) and the phone's MediaLibrary (saves into the pictures folder that the phone is given).
using System;
using System.IO;
using System.Text;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        internal static bool Updated { get; set; }

        /// <summary>
        /// Real XNA's Update updates framework components and raises their events; this stub only
        /// sets the flag that Play checks.
        /// </summary>
        public static void Update() { Updated = true; }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public sealed class SoundEffect
    {
        private SoundEffect(TimeSpan duration) { Duration = duration; }

        public TimeSpan Duration { get; }

        /// <summary>Reads a PCM WAVE; anything else is an error, as in XNA.</summary>
        public static SoundEffect FromStream(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.ASCII);
            string riff = new string(reader.ReadChars(4));
            reader.ReadInt32();
            if (riff != "RIFF" || new string(reader.ReadChars(4)) != "WAVE")
            {
                throw new ArgumentException("The stream is not a WAVE file.");
            }
            int bytesPerSecond = 0;
            while (true)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    if (reader.ReadInt16() != 1) { throw new ArgumentException("The WAVE is not PCM."); }
                    reader.ReadBytes(6);
                    bytesPerSecond = reader.ReadInt32();
                    reader.ReadBytes(size - 12);
                }
                else if (chunk == "data")
                {
                    if (bytesPerSecond == 0) { throw new ArgumentException("The WAVE has no format before its data."); }
                    return new SoundEffect(TimeSpan.FromSeconds((double)size / bytesPerSecond));
                }
                else { reader.ReadBytes(size); }
            }
        }

        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(this); }
    }

    public sealed class SoundEffectInstance
    {
        private readonly SoundEffect sound;

        internal SoundEffectInstance(SoundEffect sound) { this.sound = sound; }

        public void Play()
        {
            if (!FrameworkDispatcher.Updated)
            {
                throw new InvalidOperationException("FrameworkDispatcher.Update has not been called.");
            }
            // Unlike XNA, no audio is played; only the duration is printed.
            Console.WriteLine("sound: plays " + sound.Duration.TotalSeconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " s");
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        /// <summary>Writes the picture into the phone's pictures folder, under a name no other picture there has.</summary>
        public void SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(WindowsPhone.Phone.PicturesFolder);
            string path = Path.Combine(WindowsPhone.Phone.PicturesFolder, name);
            for (int i = 2; File.Exists(path); i++)
            {
                path = Path.Combine(WindowsPhone.Phone.PicturesFolder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            }
            using (Stream file = File.Create(path)) { source.CopyTo(file); }
            Console.WriteLine("pictures: saved " + path);
        }

        public void Dispose() { }
    }
}
