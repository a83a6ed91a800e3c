using System.Drawing;

namespace ParticleEditor
{
    /// <summary>
    /// State of one sprite. Its lifetime counts down in Update, and the owning emitter moves it to
    /// the dead list once the lifetime is at or below zero.
    /// </summary>
    class Particle
    {
        // Properties
        ParticleEmitter myEmitter; // The emitter this particle belongs to

        float xPosition, yPosition; // Particle possible position
        public float XPosition
        {
            get { return xPosition; }
            set { xPosition = value; }
        }

        public float YPosition
        {
            get { return yPosition; }
            set { yPosition = value; }
        }

        float xVelocity, yVelocity; // X and Y Velocity
        public float XVelocity
        {
            get { return xVelocity; }
            set { xVelocity = value; }
        }

        public float YVelocity
        {
            get { return yVelocity; }
            set { yVelocity = value; }
        }

        float scale = 0.0f; // Scale of the particles
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        float plifetime; // How long the particle lasts
        public float Plifetime
        {
            get { return plifetime; }
            set { plifetime = value; }
        }

        Color pColor; // The particle's color
        public Color PColor
        {
            get { return pColor; }
            set { pColor = value; }
        }

        // Methods
        public Particle(float startXPos, float startYPos, float startXVel, float startYVel,
                        float startScale, Color startColor, float lifetime)
        {
            xPosition = startXPos; // Start the particle's position
            yPosition = startYPos; // Start the particle's position
            xVelocity = startXVel; // Start the particle's velocity
            yVelocity = startYVel; // Start the particle's velocity
            scale = startScale; // Start the particle's scale
            pColor = startColor; // Start the particle's color
            plifetime = lifetime; // Start the particle's lifetime
        }

        public void SetEmitter(ParticleEmitter emitter) // Gets the particle emitter to access variables and easy resizing
        {
            myEmitter = emitter;
        }

        public void Update(float elapsedTime)
        {
            // Velocity is in units per second: 20 with an elapsedTime of 0.016 moves the particle
            // 0.32.
            plifetime -= elapsedTime; // Countdown the lifetime then die

            xPosition += xVelocity * elapsedTime; // Adjust X and Y positions
            yPosition += yVelocity * elapsedTime;
        }

        public void Render(int width, int height, int imageID)
        {
            // Positions are halved and then offset by half the screen size, so the emitter origin
            // sits at the screen centre: x 100 on an 800-wide screen draws at 450. The casts
            // truncate toward zero, and scale is used for both axes. This line throws if
            // SetEmitter has not been called.
            SGD.ManagedTextureManager.Instance.Draw(imageID, (int)(xPosition * 0.5f) + (myEmitter.XScreenSize / 2), (int)(yPosition * 0.5f) + (myEmitter.YScreenSize / 2), scale, scale, Rectangle.Empty, 0,0, 0.0f, pColor.ToArgb()); // Render particle
        }
    }
}
