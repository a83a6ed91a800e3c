/*
 * Hosts one particle emitter in a window. A 16 ms timer measures the real elapsed time, advances
 * the emitter by it and invalidates the preview. The preview's Paint handler lends its Graphics to
 * the shared texture manager singleton only while Render runs. Edits in the property grid are
 * written straight into the emitter; the handler then restores the old particle count before
 * resizing and recomputes every per-second rate. The File menu passes the emitter's load and save
 * methods into generic dialog helpers.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ParticleEditor
{
    /// <summary>
    /// The editor window: a black preview of one emitter, its settings in a grid and a File menu.
    /// </summary>
    class MainForm : Form
    {
        internal ParticleEmitter emitter; // The emitter being edited
        internal PictureBox preview = new PictureBox(); // Black area the particles are drawn on
        internal PropertyGrid grid = new PropertyGrid(); // The emitter's settings
        Timer timer = new Timer(); // Drives Update and the repaint
        Stopwatch clock = new Stopwatch(); // Time since the last tick

        public MainForm()
        {
            Text = "Particle Editor";
            ClientSize = new Size(800, 524);

            preview.Size = new Size(500, 500);
            preview.Dock = DockStyle.Left;
            preview.BackColor = Color.Black;
            preview.Paint += PreviewPaint;
            grid.Dock = DockStyle.Fill;
            grid.PropertyValueChanged += GridValueChanged;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            // Each lambda reads the emitter field only when clicked, which matters because the
            // field is still null at this point and is assigned further down.
            file.DropDownItems.Add("Open XML...", null, (s, e) => OpenFile("XML files|*.xml", emitter.Load));
            file.DropDownItems.Add("Save XML...", null, (s, e) => SaveFile("XML files|*.xml", emitter.Save));
            file.DropDownItems.Add("Open binary...", null, (s, e) => OpenFile("Binary files|*.bin", emitter.LoadInBinary));
            file.DropDownItems.Add("Save binary...", null, (s, e) => SaveFile("Binary files|*.bin", emitter.SaveInBinary));
            menu.Items.Add(file);

            Controls.Add(grid);
            // Docking is laid out from the last-added control backwards, so the menu takes the
            // top, the preview the left 500 pixels and the grid fills the rest; reordering these
            // Adds changes the layout.
            Controls.Add(preview);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // Looping, upward particles that fade out, with the preview as the screen
            emitter = new ParticleEmitter("Emitter", 40, 2.0f, 20, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, -100.0f, -100.0f,
                                          1.0f, 1.0f, Color.FromArgb(255, 255, 160, 0), Color.FromArgb(0, 255, 0, 0),
                                          true, 0, 0, 0, 8, 8, preview.Width, preview.Height);
            emitter.StartEmitter();
            grid.SelectedObject = emitter;

            timer.Interval = 16;
            timer.Tick += TimerTick;
            timer.Start();
            clock.Start();
        }

        void TimerTick(object sender, EventArgs e)
        {
            // The measured interval is used rather than a fixed 16 ms, so the simulation follows
            // wall time even when ticks arrive late; the first tick counts from the clock.Start at
            // the end of the constructor.
            float elapsed = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            emitter.Update(elapsed);
            preview.Invalidate();
        }

        internal void PreviewPaint(object sender, PaintEventArgs e)
        {
            // The Graphics from PaintEventArgs is only valid inside this handler, so Surface is
            // cleared again right after Render, leaving Draw to do nothing outside painting.
            SGD.ManagedTextureManager.Instance.Surface = e.Graphics;
            emitter.Render(emitter.ParticleImageID);
            SGD.ManagedTextureManager.Instance.Surface = null;
        }

        internal void GridValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Resize compares against the current count, so the old one goes back first
            if (e.ChangedItem.Label == "NumberOfParticles")
            {
                // For example, if the grid changes the count from 40 to 60, newSize is 60, the
                // count goes back to 40 and Resize(60) sees the growth of 20.
                int newSize = emitter.NumberOfParticles;
                emitter.NumberOfParticles = (int)e.OldValue;
                emitter.Resize(newSize);
            }

            // The setters don't recompute the rates
            emitter.UpdateXPositionRate();
            emitter.UpdateYPositionRate();
            emitter.UpdateXVelocityRate();
            emitter.UpdateYVelocityRate();
            emitter.UpdateScaleRate();
            emitter.UpdateColorRate();
        }

        void OpenFile(string filter, Action<string> load)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = filter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    load(dialog.FileName);
                    grid.Refresh(); // Show the loaded values
                }
            }
        }

        void SaveFile(string filter, Action<string> save)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = filter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    save(dialog.FileName);
            }
        }
    }
}
