/*
 * Round-trip tests for the emitter's XML and binary files and for its error handling on bad files.
 * Each test gets its own temporary file, deleted in Dispose. Caption records whether a call showed
 * a message box and with what caption, by closing the box from a timer. Saved writes distinct
 * values, and Blank loads into an emitter whose different values must all be overwritten.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ParticleEditor.Tests
{
    public class FileTests : IDisposable
    {
        string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(path);
        }

        // Runs the call and closes the message box it shows; returns the box's caption, or null
        static string Caption(Action call)
        {
            string caption = null;
            // A WinForms Timer ticks on the UI thread, so it still fires while the modal box runs
            // its own message loop.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms)
                {
                    // Takes the first open form as the box; the timer is stopped before closing so
                    // only one caption is recorded.
                    caption = box.Text;
                    timer.Stop();
                    box.Close();
                    return;
                }
            };
            // The timer must start before the call, because the call blocks until its box closes.
            timer.Start();
            call();
            timer.Stop();
            return caption;
        }

        static ParticleEmitter Saved()
        {
            ParticleEmitter emitter = new ParticleEmitter("a", 30, 1.5f, 12, 1, 5, 8, 9, 2, 6, 3, 7, 0.5f, 2,
                Color.FromArgb(255, 10, 20, 30), Color.FromArgb(0, 40, 50, 60), false, 4, 16, 8, 8, 8, 100, 100);
            emitter.ParticleImageID = 7;
            emitter.BurstTimer = 2.5f;
            return emitter;
        }

        static void AssertRestored(ParticleEmitter loaded)
        {
            Assert.Equal("a", loaded.Name);
            Assert.Equal(1.5f, loaded.ParticleLifetime);
            Assert.Equal(30, loaded.NumberOfParticles);
            Assert.Equal(5.0f, loaded.EndXPosition);
            Assert.Equal(7.0f, loaded.EndYVelocity);
            Assert.Equal(2.0f, loaded.EndScale);
            Assert.Equal(16, loaded.EmitterRectWidth);
            Assert.False(loaded.IsLooping);
            Assert.Equal(Color.FromArgb(255, 10, 20, 30), loaded.StartColor);
            Assert.Equal(Color.FromArgb(0, 40, 50, 60), loaded.EndColor);
        }

        static ParticleEmitter Blank()
        {
            return new ParticleEmitter("b", 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, Color.White, Color.White, true, 0, 0, 0, 8, 8, 100, 100);
        }

        [Fact]
        public void XmlSaveThenLoadRestoresTheSettings()
        {
            // An empty caption means Save showed a box with no title; a null result means Load
            // showed none.
            Assert.Equal("", Caption(() => Saved().Save(path)));
            ParticleEmitter loaded = Blank();
            Assert.Null(Caption(() => loaded.Load(path)));
            AssertRestored(loaded);
            Assert.Equal(7, loaded.ParticleImageID); // Only XML stores it
            Assert.Equal(2.5f, loaded.BurstTimer); // XML keeps the countdown
        }

        [Fact]
        public void BinarySaveThenLoadRestoresTheSettings()
        {
            Assert.Equal("", Caption(() => Saved().SaveInBinary(path)));
            ParticleEmitter loaded = Blank();
            // The binary load shows a box with an empty caption.
            Assert.Equal("", Caption(() => loaded.LoadInBinary(path)));
            AssertRestored(loaded);
            Assert.Equal(3.0f, loaded.BurstTimer); // Binary restarts from OriginalBurstTime
        }

        [Fact]
        public void MissingOrTruncatedFilesEndInTheErrorBox()
        {
            // Deleting the temporary file makes Load fail, and the failure must surface as a box
            // captioned "Error".
            File.Delete(path);
            Assert.Equal("Error", Caption(() => Blank().Load(path)));

            // A file of only a few bytes makes the binary load fail, and that failure must surface
            // in the same "Error" box.
            File.WriteAllBytes(path, new byte[] { 1, 0, 0, 0, 1, (byte)'a', 0, 0 });
            Assert.Equal("Error", Caption(() => Blank().LoadInBinary(path)));
        }
    }
}
