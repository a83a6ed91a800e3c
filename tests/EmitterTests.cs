/*
 * Tests for ParticleEmitter and MainForm: simulated emitter updates, the preview paint, and
 * property-grid edits. Private emitter state is read by reflection through Field and Alive.
 * Emitter builds and starts an emitter, and Run feeds it fixed time steps. Test parallelization is
 * switched off so only one WinForms form is live at a time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// WinForms under Mono wants one thread at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ParticleEditor.Tests
{
    public class EmitterTests
    {
        /// <summary>
        /// Reads a private instance field by name; a misspelt name makes GetField return null, so
        /// GetValue then throws NullReferenceException.
        /// </summary>
        static object Field(ParticleEmitter emitter, string name)
        {
            return typeof(ParticleEmitter).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(emitter);
        }

        static List<Particle> Alive(ParticleEmitter emitter)
        {
            return (List<Particle>)Field(emitter, "aliveParticles");
        }

        static ParticleEmitter Emitter(float lifetime, bool looping)
        {
            // Both emitters differ only in lifetime and looping, so the timing traces below share
            // one rate and one set of start and end values.
            ParticleEmitter emitter = new ParticleEmitter("test", 50, lifetime, 10, 0, 19, 10, 10, 100, 100, 0, 0, 1, 1,
                Color.FromArgb(255, 200, 100, 0), Color.FromArgb(55, 200, 100, 0), looping, 0, 0, 0, 8, 8, 200, 200);
            emitter.StartEmitter();
            return emitter;
        }

        static void Run(ParticleEmitter emitter, int calls, float elapsedTime)
        {
            for (int i = 0; i != calls; ++i)
                emitter.Update(elapsedTime);
        }

        [Fact]
        public void PreviewDrawsParticlesWhereParticleRenderPlacesThem()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Stopwatch clock = Stopwatch.StartNew();
                // Pumps messages for up to five seconds so the form's own updates can emit a first
                // particle; a slower start would index an empty list below.
                while (Alive(form.emitter).Count == 0 && clock.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // The newest particle is drawn last, below the older ones that move up
                Particle newest = Alive(form.emitter)[Alive(form.emitter).Count - 1];
                // The expected top-left corner is half the particle's position, offset by half the
                // emitter's screen size.
                int x = (int)(newest.XPosition * 0.5f) + form.emitter.XScreenSize / 2;
                int y = (int)(newest.YPosition * 0.5f) + form.emitter.YScreenSize / 2;

                using (Bitmap bitmap = new Bitmap(form.preview.Width, form.preview.Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // SourceCopy writes each pixel's alpha as painted instead of blending it over
                    // the empty bitmap, so the sampled alpha equals the particle's alpha.
                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    form.PreviewPaint(form.preview, new PaintEventArgs(graphics, form.preview.ClientRectangle));
                    // The bitmap rounds the other components of a half-transparent colour
                    Assert.Equal(newest.PColor.A, bitmap.GetPixel(x, y).A);
                    // The pixel left of the corner and the one eight rows below it must stay fully
                    // transparent, which pins the square's position.
                    Assert.Equal(0, bitmap.GetPixel(x - 1, y).ToArgb());
                    Assert.Equal(0, bitmap.GetPixel(x, y + 8).ToArgb());
                }
            }
        }

        [Fact]
        public void LoopingEmitsAtTheRateMovesFadesAndRetires()
        {
            ParticleEmitter emitter = Emitter(1.9f, true);

            // 10 a second: the first interval of 0.1 s runs out on the third call of 0.04 s
            Run(emitter, 2, 0.04f);
            Assert.Empty(Alive(emitter));
            Run(emitter, 1, 0.04f);
            Particle first = Assert.Single(Alive(emitter));
            // 100 a second from the velocity, 19 / 1.9 a second from the end position
            Assert.Equal(4.4f, first.XPosition, 3);
            Assert.Equal(10.0f, first.YPosition, 3);
            Assert.Equal(255, first.PColor.A);

            // After 30 calls in all, 1.2 s have passed and ten particles are alive.
            Run(emitter, 27, 0.04f);
            Assert.Equal(10, Alive(emitter).Count);
            // After 1.08 s of age: 255 + (int)(-200 / 1.9 * 1.08)
            Assert.Equal(142, first.PColor.A);

            // The first particle's 48th update takes its lifetime of 1.9 s below zero
            Run(emitter, 19, 0.04f);
            Assert.Contains(first, Alive(emitter));
            Run(emitter, 1, 0.04f);
            Assert.DoesNotContain(first, Alive(emitter));
            // Once the first particle is retired, the dead list holds 51 entries.
            Assert.Equal(51, ((List<Particle>)Field(emitter, "deadParticles")).Count);
        }

        [Fact]
        public void BurstModeEmitsPausesAndEmitsAgain()
        {
            ParticleEmitter emitter = Emitter(1.2f, false);

            Run(emitter, 6, 0.5f); // 3 s of burst
            Assert.NotEmpty(Alive(emitter));
            Assert.InRange(emitter.EndXVelocity, -20, 19);

            // Seven more half-second steps pass the wait and the reset, leaving nothing alive; the
            // next step emits again.
            Run(emitter, 7, 0.5f); // 3 s of waiting, then the reset
            Assert.Empty(Alive(emitter));

            Run(emitter, 1, 0.5f);
            Assert.Single(Alive(emitter));
        }

        static GridItem Item(PropertyGrid grid, string label)
        {
            // Climbs from the selected item to the grid root, then searches category and property
            // levels for the label; a missing label returns null, and Edit then throws.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            foreach (GridItem category in root.GridItems)
                foreach (GridItem item in category.GridItems)
                    if (item.Label == label)
                        return item;
            return null;
        }

        static void Edit(MainForm form, string label, object value)
        {
            GridItem item = Item(form.grid, label);
            object oldValue = item.Value;
            // Sets the value through the property descriptor and then calls the form's change
            // handler with the old value, which is the sequence a user edit in the grid raises.
            item.PropertyDescriptor.SetValue(form.emitter, value);
            form.GridValueChanged(form.grid, new PropertyValueChangedEventArgs(item, oldValue));
        }

        [Fact]
        public void GridEditsRecomputeTheRatesAndResizeThePool()
        {
            using (MainForm form = new MainForm())
            {
                Edit(form, "EndXPosition", 100.0f);
                // Setting EndXPosition to 100 must recompute the private x position rate to 50.
                Assert.Equal(50.0f, (float)Field(form.emitter, "xPositionRate"));

                // Raising and then lowering the particle count must resize the dead list to 60 and
                // then to 10.
                Edit(form, "NumberOfParticles", 60);
                Assert.Equal(60, ((List<Particle>)Field(form.emitter, "deadParticles")).Count);
                Edit(form, "NumberOfParticles", 10);
                Assert.Equal(10, ((List<Particle>)Field(form.emitter, "deadParticles")).Count);
            }
        }
    }
}
