// Stand-in for the game's SGD renderer (its Direct3D texture manager), which is not available
// here. Draw paints a plain square of the particle's colour on the Graphics the editor hands it.
using System.Drawing;

namespace SGD
{
    class ManagedTextureManager
    {
        static ManagedTextureManager instance = new ManagedTextureManager();
        public static ManagedTextureManager Instance
        {
            get { return instance; }
        }

        Graphics surface; // Where Draw paints; nothing is drawn while it is null
        public Graphics Surface
        {
            get { return surface; }
            set { surface = value; }
        }

        const float baseSize = 8.0f; // Side of a square at scale 1

        public void Draw(int id, int x, int y, float scaleX, float scaleY, Rectangle section,
                         int rotCenterX, int rotCenterY, float rotation, int color)
        {
            if (surface == null)
                return;

            using (SolidBrush brush = new SolidBrush(Color.FromArgb(color)))
            {
                surface.FillRectangle(brush, x, y, baseSize * scaleX, baseSize * scaleY);
            }
        }
    }
}
