/*
 * Models a 2D particle emitter for the editor. It holds start and end values for position,
 * velocity, scale and colour, and turns each pair into a per-second rate spread over one particle
 * lifetime. It spawns Particle objects on a timer and pushes every alive particle along those
 * shared rates each frame. The constructor sets the values and computes the rates, StartEmitter
 * seeds the dead list that Update needs before it will emit, and Render draws only the alive list.
 * Settings are written and read in an XML format (Save/Load) and in a binary format
 * (SaveInBinary/LoadInBinary), each with its own field order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Drawing;

namespace ParticleEditor
{
    /// <summary>
    /// Each Particle keeps only its own position, velocity, scale, colour and remaining lifetime.
    /// The rates that change these values live here and are shared by all particles, so changing a
    /// rate affects every alive particle on the next Update.
    /// </summary>
    class ParticleEmitter
    {
        // Properties
        #region PARTICLE EMITTER STUFF
        //Emit offsets
        int yEmitOffset = 0;
        /// <summary>
        /// The emit offsets are added to StartXPosition and StartYPosition only when Update creates
        /// a particle. Changing them moves where new particles appear, while particles that are
        /// already alive keep their positions.
        /// </summary>
        public int YEmitOffset
        {
            get { return yEmitOffset; }
            set { yEmitOffset = value; }
        }
        int xEmitOffset = 0;
        public int XEmitOffset
        {
            get { return xEmitOffset; }
            set { xEmitOffset = value; }
        }
        // Emitter special stuff
        float timer = 0.0f;     // Your normal every second timer for particle emitting
        /// <summary>
        /// Seconds left in the current burst. Update counts it down only in non-looping mode and
        /// emits during that window. Once it reaches zero, waitTime runs down and then this is
        /// refilled from OriginalBurstTime.
        /// </summary>
        float burstTimer = 0.0f;
        public float BurstTimer
        {
            get { return burstTimer; }
            set { burstTimer = value; }
        }
        /// <summary>
        /// The length of one burst. The binary format stores this value, and Update copies it back
        /// into BurstTimer after each wait.
        /// </summary>
        float originalBurstTime = 0.0f;
        public float OriginalBurstTime
        {
            get { return originalBurstTime; }
            set { originalBurstTime = value; }
        }
        /// <summary>
        /// The pause between bursts, in seconds. Both the constructor and Update reset it to 3
        /// rather than to a stored value.
        /// </summary>
        float waitTime = 0.0f;

        /// <summary>
        /// Each Particle reads the screen size through its emitter reference in its Render. It
        /// draws at half its position plus half the screen size, so position 0,0 lands at the
        /// screen centre. For example, width 800 and XPosition 100 draw at x = 50 + 400 = 450.
        /// </summary>
        int xScreenSize = 0;    // Dealing with the orgin to convert 2D to 3D
        public int XScreenSize
        {
            get { return xScreenSize; }
            set { xScreenSize = value; }
        }
        int yScreenSize = 0;
        public int YScreenSize
        {
            get { return yScreenSize; }
            set { yScreenSize = value; }
        }
        /// <summary>
        /// Render walks only aliveParticles. Update moves a particle to deadParticles once its
        /// lifetime runs out. Update also emits only while deadParticles is non-empty and
        /// aliveParticles has fewer than numberOfParticles entries.
        /// </summary>
        List<Particle> aliveParticles = new List<Particle>();   // Our living particles list
        List<Particle> deadParticles = new List<Particle>();    // Our dead particles list

        string name = null;   // XML name
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// This is the cap on alive particles that Update checks. StartEmitter and Resize also use
        /// it as the count when they fill deadParticles.
        /// </summary>
        int numberOfParticles = 0;  // Number of particles that we want among the XY coordinates
        public int NumberOfParticles
        {
            get { return numberOfParticles; }
            set { numberOfParticles = value; }
        }
        float particleLifetime = 0.0f; // How long you want the individual particle to last
        public float ParticleLifetime
        {
            get { return particleLifetime; }
            set { particleLifetime = value; }
        }
        /// <summary>
        /// Particles are emitted every 1 / ParticleRate seconds; for example, a rate of 20 gives
        /// 0.05 s. Because 1.0f / int is float division, a rate of 0 gives an infinite interval, so
        /// nothing is emitted.
        /// </summary>
        int particleRate = 0; // How many particles spit out per second
        public int ParticleRate
        {
            get { return particleRate; }
            set { particleRate = value; }
        }
        float burstRate = 0.0f; // Burst rate
        public float BurstRate
        {
            get { return burstRate; }
            set { burstRate = value; }
        }

        float xPositionRate = 0.0f; // How quickly they go place to place in X direction
        /// <summary>
        /// This is the per-second change in X position, applied on top of velocity movement.
        /// Dividing by ParticleLifetime spreads the change over one lifetime: start 0, end 100 and
        /// lifetime 2 give 50 per second. With a lifetime of 0, float division yields infinity or
        /// NaN instead of throwing.
        /// </summary>
        public void UpdateXPositionRate()
        {
            xPositionRate = (EndXPosition - StartXPosition) / ParticleLifetime;
        }
        float startXPosition = 0.0f;
        public float StartXPosition
        {
            get { return startXPosition; }
            set { startXPosition = value; }
        }
        float endXPosition = 0.0f;
        public float EndXPosition
        {
            get { return endXPosition; }
            set { endXPosition = value; }
        }

        float xVelocityRate = 0.0f; // How quickly the X velocity changes
        /// <summary>
        /// Update adds this rate times elapsedTime to each alive particle's X velocity, so velocity
        /// moves linearly from StartXVelocity toward EndXVelocity over one lifetime. Burst mode
        /// rewrites EndXVelocity and calls this again for each particle it emits.
        /// </summary>
        public void UpdateXVelocityRate()
        {
            xVelocityRate = (EndXVelocity - StartXVelocity) / ParticleLifetime;
        }
        float startXVelocity = 0.0f;
        public float StartXVelocity
        {
            get { return startXVelocity; }
            set { startXVelocity = value; }
        }
        float endXVelocity = 0.0f;
        public float EndXVelocity
        {
            get { return endXVelocity; }
            set { endXVelocity = value; }
        }

        
        float yPositionRate = 0.0f; // How quickly they go place to place in Y direction
        /// <summary>
        /// This is the Y counterpart of UpdateXPositionRate. The property setters do not recompute
        /// it, so it must be called again after StartYPosition, EndYPosition or ParticleLifetime
        /// change.
        /// </summary>
        public void UpdateYPositionRate()
        {
            yPositionRate = (EndYPosition - StartYPosition) / ParticleLifetime;
        }
        float startYPosition = 0.0f;
        public float StartYPosition
        {
            get { return startYPosition; }
            set { startYPosition = value; }
        }
        float endYPosition = 0.0f;
        public float EndYPosition
        {
            get { return endYPosition; }
            set { endYPosition = value; }
        }
        
        float yVelocityRate = 0.0f; // How quickly the Y velocity changes
        /// <summary>
        /// Same pattern as the X velocity rate. Burst mode also calls it after picking a random
        /// EndYVelocity.
        /// </summary>
        public void UpdateYVelocityRate()
        {
            yVelocityRate = (EndYVelocity - StartYVelocity) / ParticleLifetime;
        }
        float startYVelocity = 0.0f;
        public float StartYVelocity
        {
            get { return startYVelocity; }
            set { startYVelocity = value; }
        }
        float endYVelocity = 0.0f;
        public float EndYVelocity
        {
            get { return endYVelocity; }
            set { endYVelocity = value; }
        }
        
        float scaleRate = 0.0f; // How quick the particles scale really big
        /// <summary>
        /// Scale changes linearly over one lifetime. For example, start 0.5, end 2.5 and lifetime 4
        /// give 0.5 per second, added to each alive particle's Scale in Update.
        /// </summary>
        public void UpdateScaleRate()
        {
                scaleRate = (EndScale - StartScale) / ParticleLifetime;
        }
        float startScale = 0.0f;
        public float StartScale
        {
            get { return startScale; }
            set { startScale = value; }
        }
        float endScale = 0.0f;
        public float EndScale
        {
            get { return endScale; }
            set { endScale = value; }
        }

        float[] colorRate = new float[4]; // How quick the particles change colors
        /// <summary>
        /// The array order is A, R, G, B, matching Color.FromArgb and how Update reads it. Each
        /// channel is a byte, so the difference is an int before it is divided by the float
        /// lifetime. For example, alpha going from 255 to 0 over 5 seconds gives -51 per second.
        /// </summary>
        public void UpdateColorRate()
        {
                colorRate[0] = (endColor.A - startColor.A) / ParticleLifetime;
                colorRate[1] = (endColor.R - startColor.R) / ParticleLifetime;
                colorRate[2] = (endColor.G - startColor.G) / ParticleLifetime;
                colorRate[3] = (endColor.B - startColor.B) / ParticleLifetime;
        }
        Color startColor;
        public Color StartColor
        {
            get { return startColor; }
            set { startColor = value; }
        }
        Color endColor;
        public Color EndColor
        {
            get { return endColor; }
            set { endColor = value; }
        }

        // System stuff, burst mode, emitter size, particle sizes, etc.
        bool isLooping; // Do you want the emitter to loop?
        public bool IsLooping
        {
            get { return isLooping; }
            set { isLooping = value; }
        }
        int coneSize; // Size of the cone
        public int ConeSize
        {
            get { return coneSize; }
            set { coneSize = value; }
        }
        /// <summary>
        /// A single shared Random, used only by burst mode to pick a new end velocity for each
        /// emitted particle.
        /// </summary>
        Random randomVelocity = new Random();
        int emitterRectWidth; // Emitter width coords
        public int EmitterRectWidth
        {
            get { return emitterRectWidth; }
            set { emitterRectWidth = value; }
        }
        int emitterRectHeight; // Emitter height coords
        public int EmitterRectHeight
        {
            get { return emitterRectHeight; }
            set { emitterRectHeight = value; }
        }
        int particleWidth; // Width of each rendered particle
        public int ParticleWidth
        {
            get { return particleWidth; }
            set { particleWidth = value; }
        }
        int particleHeight; // Height of each rendered particle
        public int ParticleHeight
        {
            get { return particleHeight; }
            set { particleHeight = value; }
        }
        /// <summary>
        /// This value is written to and read from XML. Render draws with the ImageID passed to it,
        /// not with this field.
        /// </summary>
        int particleImageID = 0; // Which particle image to render
        public int ParticleImageID
        {
            get { return particleImageID; }
            set { particleImageID = value; }
        }
        int sourceBlend = 0; // Source blending type
        public int SourceBlend
        {
            get { return sourceBlend; }
            set { sourceBlend = value; }
        }
        int destinationBlend = 0; // Destination blending type
        public int DestinationBlend
        {
            get { return destinationBlend; }
            set { destinationBlend = value; }
        }

        #endregion

        #region FILE I/O

        /// <summary>
        /// Walks the XML nodes and, for each Emitter element (a later one overwrites an earlier
        /// one), sets each property from the attribute Save writes under the same name. Values are
        /// parsed with the current culture, just as Save writes them with ToString. Any failure is
        /// caught and shown in a message box; a missing attribute makes GetAttribute return null,
        /// so Parse throws. Properties parsed before the failure keep their new values.
        /// </summary>
        public void Load(string fileName)
        {
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(fileName);
                // A null resolver stops the reader from fetching external resources, such as a
                // referenced DTD.
                reader.XmlResolver = null;

                // Consumes the first node, which in a file from Save is the XML declaration. The
                // loop then reads onward from there.
                reader.Read();
                while (reader.Read())
                {
                    // Moves back to the element node if the reader is positioned on an attribute.
                    reader.MoveToElement();
                    // Checks to see if the load valid XML and sees if it's the "Emitter" class
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Emitter")
                        {
                            Name = reader.GetAttribute("name");
                            ParticleImageID = int.Parse(reader.GetAttribute("imageid"));
                            ParticleLifetime = float.Parse(reader.GetAttribute("particlelifetime"));
                            NumberOfParticles = int.Parse(reader.GetAttribute("numberofparticles"));
                            ParticleRate = int.Parse(reader.GetAttribute("particlerate"));
                            BurstTimer = float.Parse(reader.GetAttribute("bursttimer"));
                            // The rates are taken as stored rather than recomputed from the start
                            // and end values loaded below.
                            xPositionRate = float.Parse(reader.GetAttribute("xpositionrate"));
                            yPositionRate = float.Parse(reader.GetAttribute("ypositionrate"));
                            scaleRate = float.Parse(reader.GetAttribute("scalerate"));
                            xVelocityRate = float.Parse(reader.GetAttribute("xvelocityrate"));
                            yVelocityRate = float.Parse(reader.GetAttribute("yvelocityrate"));
                            StartXPosition = float.Parse(reader.GetAttribute("startxposition"));
                            StartYPosition = float.Parse(reader.GetAttribute("startyposition"));
                            EndXPosition = float.Parse(reader.GetAttribute("endxposition"));
                            EndYPosition = float.Parse(reader.GetAttribute("endyposition"));
                            StartScale = float.Parse(reader.GetAttribute("startscale"));
                            EndScale = float.Parse(reader.GetAttribute("endscale"));
                            StartXVelocity = float.Parse(reader.GetAttribute("startxvelocity"));
                            StartYVelocity = float.Parse(reader.GetAttribute("startyvelocity"));
                            EndXVelocity = float.Parse(reader.GetAttribute("endxvelocity"));
                            EndYVelocity = float.Parse(reader.GetAttribute("endyvelocity"));
                            EmitterRectWidth = int.Parse(reader.GetAttribute("emitterwidth"));
                            EmitterRectHeight = int.Parse(reader.GetAttribute("emitterheight"));
                            SourceBlend = int.Parse(reader.GetAttribute("sourceblend"));
                            DestinationBlend = int.Parse(reader.GetAttribute("destinationblend"));
                            IsLooping = bool.Parse(reader.GetAttribute("islooping"));
                            // Each colour channel is a separate attribute. FromArgb takes them in
                            // A, R, G, B order and throws for any value outside 0-255, which ends
                            // the load through the catch.
                            int[] tempStartColors = new int[4];
                            tempStartColors[0] = int.Parse(reader.GetAttribute("startcolorA"));
                            tempStartColors[1] = int.Parse(reader.GetAttribute("startcolorR"));
                            tempStartColors[2] = int.Parse(reader.GetAttribute("startcolorG"));
                            tempStartColors[3] = int.Parse(reader.GetAttribute("startcolorB"));
                            StartColor = Color.FromArgb(
                                tempStartColors[0],
                                tempStartColors[1],
                                tempStartColors[2],
                                tempStartColors[3]);
                            int[] tempEndColors = new int[4];
                            tempEndColors[0] = int.Parse(reader.GetAttribute("endcolorA"));
                            tempEndColors[1] = int.Parse(reader.GetAttribute("endcolorR"));
                            tempEndColors[2] = int.Parse(reader.GetAttribute("endcolorG"));
                            tempEndColors[3] = int.Parse(reader.GetAttribute("endcolorB"));
                            EndColor = Color.FromArgb(
                                tempEndColors[0],
                                tempEndColors[1],
                                tempEndColors[2],
                                tempEndColors[3]);
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                // Only the part of the path after the last backslash is shown. LastIndexOf returns
                // -1 when there is no backslash, so adding 1 gives 0 and the whole name appears.
                System.Windows.Forms.MessageBox.Show("Error trying to load " + fileName.Substring(fileName.LastIndexOf("\\") + 1) + ": " + ex.Message, "Error");
            }
            finally
            {
                if (reader != null)
                    reader.Close(); // Also closes the file after an error
            }
        }

        /// <summary>
        /// Reads fields in exactly the order SaveInBinary writes them, so a field added or moved
        /// there must be matched here. The layout is: int name length, length-prefixed name string,
        /// lifetime float, particle count and rate ints, burst time float, five rate floats, ten
        /// start/end floats, four ints, one bool, eight colour bytes, then four colour-rate floats.
        /// A short file throws partway through and is reported in a message box, and fields read
        /// before that stay set.
        /// </summary>
        public void LoadInBinary(string fileName)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(fileName, FileMode.Open);
                BinaryReader reader = new BinaryReader(stream);
                // Discards the name length that SaveInBinary writes first. ReadString reads its
                // own length prefix, so this int is not needed to read the name.
                reader.ReadInt32();
                Name = reader.ReadString();
                // Reads four raw bytes and converts them to a float with BitConverter, which
                // matches BinaryWriter's little-endian float on a little-endian machine. If the
                // file is cut short, fewer than four bytes come back and ToSingle throws.
                byte[] lifetime = reader.ReadBytes(sizeof(float));
                ParticleLifetime = BitConverter.ToSingle(lifetime, 0);
                NumberOfParticles = reader.ReadInt32();
                ParticleRate = reader.ReadInt32();
                byte[] burst = reader.ReadBytes(sizeof(float));
                OriginalBurstTime = BitConverter.ToSingle(burst, 0);
                // Both the stored burst length and the live countdown take the loaded value, so
                // the first burst runs at full length.
                BurstTimer = OriginalBurstTime;
                #region dealing with the rates
                byte[] xpositionrate = reader.ReadBytes(sizeof(float));
                xPositionRate = BitConverter.ToSingle(xpositionrate, 0);
                byte[] ypositionrate = reader.ReadBytes(sizeof(float));
                yPositionRate = BitConverter.ToSingle(ypositionrate, 0);
                byte[] scalerate = reader.ReadBytes(sizeof(float));
                scaleRate = BitConverter.ToSingle(scalerate, 0);
                byte[] xvelocityrate = reader.ReadBytes(sizeof(float));
                xVelocityRate = BitConverter.ToSingle(xvelocityrate, 0);
                byte[] yvelocityrate = reader.ReadBytes(sizeof(float));
                yVelocityRate = BitConverter.ToSingle(yvelocityrate, 0);
                #endregion
                #region dealing with properties
                byte[] startxposition = reader.ReadBytes(sizeof(float));
                StartXPosition = BitConverter.ToSingle(startxposition, 0);
                byte[] startyposition = reader.ReadBytes(sizeof(float));
                StartYPosition = BitConverter.ToSingle(startyposition, 0);
                byte[] endxposition = reader.ReadBytes(sizeof(float));
                EndXPosition = BitConverter.ToSingle(endxposition, 0);
                byte[] endyposition = reader.ReadBytes(sizeof(float));
                EndYPosition = BitConverter.ToSingle(endyposition, 0);
                byte[] startscale = reader.ReadBytes(sizeof(float));
                StartScale = BitConverter.ToSingle(startscale, 0);
                byte[] endscale = reader.ReadBytes(sizeof(float));
                EndScale = BitConverter.ToSingle(endscale, 0);
                byte[] startxvelocity = reader.ReadBytes(sizeof(float));
                StartXVelocity = BitConverter.ToSingle(startxvelocity, 0);
                byte[] startyvelocity = reader.ReadBytes(sizeof(float));
                StartYVelocity = BitConverter.ToSingle(startyvelocity, 0);
                byte[] endxvelocity = reader.ReadBytes(sizeof(float));
                EndXVelocity = BitConverter.ToSingle(endxvelocity, 0);
                byte[] endyvelocity = reader.ReadBytes(sizeof(float));
                EndYVelocity = BitConverter.ToSingle(endyvelocity, 0);

                EmitterRectWidth = reader.ReadInt32();
                EmitterRectHeight = reader.ReadInt32();
                SourceBlend = reader.ReadInt32();
                DestinationBlend = reader.ReadInt32();
                IsLooping = reader.ReadBoolean();
                #endregion
                #region color deal
                // Each channel was written as one byte, because Color's A, R, G and B are bytes.
                // ReadByte reads them back in A, R, G, B order.
                int[] tempStartColors = new int[4];
                tempStartColors[0] = reader.ReadByte();
                tempStartColors[1] = reader.ReadByte();
                tempStartColors[2] = reader.ReadByte();
                tempStartColors[3] = reader.ReadByte();
                StartColor = Color.FromArgb(
                    tempStartColors[0],
                    tempStartColors[1],
                    tempStartColors[2],
                    tempStartColors[3]);
                int[] tempEndColors = new int[4];
                tempEndColors[0] = reader.ReadByte();
                tempEndColors[1] = reader.ReadByte();
                tempEndColors[2] = reader.ReadByte();
                tempEndColors[3] = reader.ReadByte();
                EndColor = Color.FromArgb(
                    tempEndColors[0],
                    tempEndColors[1],
                    tempEndColors[2],
                    tempEndColors[3]);
                #endregion

                // The four colour rates are loaded as stored, in A, R, G, B order, not recomputed
                // from the colours and lifetime.
                for (int i = 0; i != 4; ++i)
                {
                    byte[] colorrate = reader.ReadBytes(sizeof(float));
                    colorRate[i] = BitConverter.ToSingle(colorrate, 0);
                }

                // Closing the BinaryReader also closes the stream. The finally block closes it
                // again, which FileStream allows.
                reader.Close();

                System.Windows.Forms.MessageBox.Show(fileName.Substring(fileName.LastIndexOf("\\") + 1) + " was loaded!!");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error trying to load " + fileName.Substring(fileName.LastIndexOf("\\") + 1) + ": " + ex.Message, "Error");
            }
            finally
            {
                if (stream != null)
                    stream.Close(); // Also closes the file after an error
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file. Each value goes through the BinaryWriter
        /// overload for its property type, so ints take 4 bytes, floats 4, the bool 1 and each
        /// colour channel 1. A null Name throws on Name.Length, and the catch reports it.
        /// </summary>
        public void SaveInBinary(string fileName)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(fileName, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(stream);
                // The name length is written as its own int ahead of the length-prefixed string;
                // LoadInBinary reads it and discards it.
                writer.Write(Name.Length);
                writer.Write(Name);
                writer.Write(ParticleLifetime);
                writer.Write(NumberOfParticles);
                writer.Write(ParticleRate);
                // The stored burst length is saved, not the live BurstTimer, so saving in the
                // middle of a burst keeps the full length.
                writer.Write(OriginalBurstTime);
                writer.Write(xPositionRate);
                writer.Write(yPositionRate);
                writer.Write(scaleRate);
                writer.Write(xVelocityRate);
                writer.Write(yVelocityRate);
                writer.Write(StartXPosition);
                writer.Write(StartYPosition);
                writer.Write(EndXPosition);
                writer.Write(EndYPosition);
                writer.Write(StartScale);
                writer.Write(EndScale);
                writer.Write(StartXVelocity);
                writer.Write(StartYVelocity);
                writer.Write(EndXVelocity);
                writer.Write(EndYVelocity);
                writer.Write(EmitterRectWidth);
                writer.Write(EmitterRectHeight);
                writer.Write(SourceBlend);
                writer.Write(DestinationBlend);
                writer.Write(IsLooping);
                writer.Write(StartColor.A);
                writer.Write(StartColor.R);
                writer.Write(StartColor.G);
                writer.Write(StartColor.B);
                writer.Write(EndColor.A);
                writer.Write(EndColor.R);
                writer.Write(EndColor.G);
                writer.Write(EndColor.B);

                // The colour rates come last, after the eight colour bytes, in A, R, G, B order.
                for (int i = 0; i != 4; ++i)
                    writer.Write(colorRate[i]);

                writer.Close();
                System.Windows.Forms.MessageBox.Show(fileName.Substring(fileName.LastIndexOf("\\") + 1) + " was saved!!");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error trying to load " + fileName.Substring(fileName.LastIndexOf("\\") + 1) + ": " + ex.Message, "Error");
            }
            finally
            {
                if (stream != null)
                    stream.Close(); // Also closes the file after an error
            }
        }

        /// <summary>
        /// Writes one Emitter element with every setting as a string attribute, using the attribute
        /// names that Load reads. Numbers use ToString with the current culture, which matches the
        /// Parse calls in Load. A null Name throws on Name.ToString, and the catch reports it.
        /// </summary>
        public void Save(string fileName)
        {
            XmlTextWriter writer = null;
            try
            {
                // A null encoding makes XmlTextWriter write UTF-8.
                writer = new XmlTextWriter(fileName, null);

                #region "Emitter" stuff
                writer.WriteStartDocument();
                writer.WriteStartElement("Emitter");
                writer.WriteAttributeString("name", Name.ToString());
                writer.WriteAttributeString("imageid", ParticleImageID.ToString());
                writer.WriteAttributeString("particlelifetime", ParticleLifetime.ToString());
                writer.WriteAttributeString("numberofparticles", NumberOfParticles.ToString());
                writer.WriteAttributeString("particlerate", ParticleRate.ToString());
                // This is the live countdown at the moment of saving.
                writer.WriteAttributeString("bursttimer", BurstTimer.ToString());
                writer.WriteAttributeString("xpositionrate", xPositionRate.ToString());
                writer.WriteAttributeString("ypositionrate", yPositionRate.ToString());
                writer.WriteAttributeString("scalerate", scaleRate.ToString());
                writer.WriteAttributeString("xvelocityrate", xVelocityRate.ToString());
                writer.WriteAttributeString("yvelocityrate", yVelocityRate.ToString());
                writer.WriteAttributeString("startxposition", StartXPosition.ToString());
                writer.WriteAttributeString("startyposition", StartYPosition.ToString());
                writer.WriteAttributeString("endxposition", EndXPosition.ToString());
                writer.WriteAttributeString("endyposition", EndYPosition.ToString());
                writer.WriteAttributeString("startscale", StartScale.ToString());
                writer.WriteAttributeString("endscale", EndScale.ToString());
                writer.WriteAttributeString("startxvelocity", StartXVelocity.ToString());
                writer.WriteAttributeString("startyvelocity", StartYVelocity.ToString());
                writer.WriteAttributeString("endxvelocity", EndXVelocity.ToString());
                writer.WriteAttributeString("endyvelocity", EndYVelocity.ToString());
                writer.WriteAttributeString("emitterwidth", EmitterRectWidth.ToString());
                writer.WriteAttributeString("emitterheight", EmitterRectHeight.ToString());
                writer.WriteAttributeString("sourceblend", SourceBlend.ToString());
                writer.WriteAttributeString("destinationblend", DestinationBlend.ToString());
                // bool.ToString gives True or False, both of which bool.Parse in Load accepts.
                writer.WriteAttributeString("islooping", IsLooping.ToString());
                writer.WriteAttributeString("startcolorA", StartColor.A.ToString());
                writer.WriteAttributeString("startcolorR", StartColor.R.ToString());
                writer.WriteAttributeString("startcolorG", StartColor.G.ToString());
                writer.WriteAttributeString("startcolorB", StartColor.B.ToString());
                writer.WriteAttributeString("endcolorA", EndColor.A.ToString());
                writer.WriteAttributeString("endcolorR", EndColor.R.ToString());
                writer.WriteAttributeString("endcolorG", EndColor.G.ToString());
                writer.WriteAttributeString("endcolorB", EndColor.B.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                #endregion
                writer.Close();

                System.Windows.Forms.MessageBox.Show(fileName.Substring(fileName.LastIndexOf("\\") + 1) + " was saved!!");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error trying to load " + fileName.Substring(fileName.LastIndexOf("\\") + 1) + ": " + ex.Message, "Error");
            }
            finally
            {
                if (writer != null)
                    writer.Close(); // Also closes the file after an error
            }
        }
        #endregion


        // Methods
        #region CONSTRUCTORS/RENDER/UPDATES/RESIZE
        // Huge constructor that took forever to write == HUGE HEADACHE!!
        public ParticleEmitter(string _name, int _numberOfParticles, float _particleLifetime, int _particleRate,
                               float _startXPosition, float _endXPosition, float _startYPosition, float _endYPosition, float _startXVelocity, float _endXVelocity, 
                               float _startYVelocity, float _endYVelocity, float _startScale, float _endScale,
                               Color _startColor, Color _endColor, bool _isLooping, int _coneSize, int _emitterRectWidth, int _emitterRectHeight,
                               int _particleWidth, int _particleHeight, int screenWidth, int screenHeight)
        {
            // Emitter starts initialization
            name = _name;
            numberOfParticles = _numberOfParticles;
            particleLifetime = _particleLifetime;
            particleRate = _particleRate;

            startXPosition = _startXPosition;
            endXPosition = _endXPosition;
            startYPosition = _startYPosition;
            endYPosition = _endYPosition;
            startXVelocity = _startXVelocity;
            endXVelocity = _endXVelocity;
            startYVelocity = _startYVelocity;
            endYVelocity = _endYVelocity;
            startScale = _startScale;
            endScale = _endScale;
            startColor = _startColor;
            endColor = _endColor;

            isLooping = _isLooping;
            coneSize = _coneSize;
            emitterRectWidth = _emitterRectWidth;
            emitterRectHeight = _emitterRectHeight;

            particleWidth = _particleWidth;
            particleHeight = _particleHeight;

            // Kept for each particle's Render, which centres its drawing using half of these
            // sizes.
            xScreenSize = screenWidth;
            yScreenSize = screenHeight;

            // The rates are derived only after every start, end and lifetime field has been
            // assigned, because each rate is computed from those fields.
            UpdateXPositionRate();
            UpdateYPositionRate();
            UpdateXVelocityRate();
            UpdateYVelocityRate();
            UpdateScaleRate();
            UpdateColorRate();

            // The burst length and the wait between bursts both start at 3 seconds, whatever the
            // arguments are.
            burstTimer = 3.0f;
            originalBurstTime = 3.0f;
            waitTime = 3.0f;

            // Making sure they emit properly
            timer = 1.0f / ParticleRate; 
        }

        /// <summary>
        /// Draws the alive particles only. Each one draws with the ImageID passed here, its own
        /// scale and colour, and this emitter's screen size.
        /// </summary>
        public void Render(int ImageID) // Render each particle and it's function respectively
        {
            for (int i = 0; i != aliveParticles.Count; ++i)
            {
                aliveParticles[i].Render(particleWidth, particleHeight, ImageID);
            }
        }

        /// <summary>
        /// Fills deadParticles with numberOfParticles fresh particles. Update will not emit until
        /// the dead list holds at least one, so this must run before the first Update. Calling it
        /// again appends another full set.
        /// </summary>
        public void StartEmitter() // Start up the emitter! All the particles now are available to be used
        {
            for (int i = 0; i != numberOfParticles; ++i)
            {
                Particle p = new Particle(startXPosition, startYPosition, startXVelocity,
                                          startYVelocity, startScale, startColor, particleLifetime);

                p.SetEmitter(this); // Initialize that individual Particle class emitter and use it so it can resize correctly later

                deadParticles.Add(p);
            }
        }

        /// <summary>
        /// Alive particles are left alone, so any beyond newSize live out their lifetimes, and no
        /// new ones are emitted until the alive count falls below the new cap. For example, going
        /// from 10 to 15 adds 5 dead particles, while going from 10 to 4 clears the dead list and
        /// adds 4.
        /// </summary>
        public void Resize(int newSize)
        {
            // Resize works by taking your current number of particles and adjusting it to how much
            // you wanted the emitter to hold
            // if the size is not less, resize the emitter by just adding the difference
            // if the size is less, resize the emitter by clearing the dead particle list and reemitting it
            if (newSize >= numberOfParticles)
            {
                // Runs newSize - numberOfParticles times, which is zero when the size is
                // unchanged.
                for (int i = 0; i != newSize - numberOfParticles; ++i) 
                {                  
                    Particle p = new Particle(startXPosition, startYPosition, startXVelocity,
                       startYVelocity, startScale, startColor, particleLifetime);

                    p.SetEmitter(this); // Initialize that individual Particle class emitter and use it so it can resize correctly later
                    deadParticles.Add(p);
                }
            }
            else
            {
                deadParticles.Clear();

                for (int i = 0; i != newSize; ++i) 
                {
                    Particle p = new Particle(startXPosition, startYPosition, startXVelocity,
                                              startYVelocity, startScale, startColor, particleLifetime);

                    p.SetEmitter(this); // Initialize that individual Particle class emitter and use it so it can resize correctly later
                    deadParticles.Add(p);
                }
            }

            numberOfParticles = newSize; // Set the max number of particles equal to the current size
        }

        // Accesses the information of the Particle class and updates each variable of the emitter individually 
        // NOTE: Could not update everything in the Particle class, since each one had special update functions like
        // updating the color based on the total percents, etc.
        public void Update(float elapsedTime) 
        {
            // The timer counts down every frame in both modes, even while emission is blocked.
            // When emission resumes it may already be below zero, so the first particle appears at
            // once.
            timer -= elapsedTime; // Set up that timer

            // Emission gate. The particle emitted below is newly constructed; the dead list is
            // only checked for being non-empty. Because the timer is reset rather than carried
            // over, at most one particle is emitted per frame, even when the rate is higher than
            // the frame rate.
            if (deadParticles.Count > 0 && aliveParticles.Count < numberOfParticles)
            {
                if (IsLooping == false) // Burst mode, give it a wait and then burst them up
                {
                    if (burstTimer > 0.0f) // Start burst mode and set it off, wait and then you can burst again
                    {
                        burstTimer -= elapsedTime; // Set up the burst timer
                        if (timer < 0.0f)
                        {
                            // Random.Next excludes its upper bound, so each end velocity is a
                            // whole number from -20 to 19. The recomputed rates apply to every
                            // alive particle, not just the new one.
                            endXVelocity = randomVelocity.Next(-20, 20);
                            endYVelocity = randomVelocity.Next(-20, 20);
                            UpdateXVelocityRate();
                            UpdateYVelocityRate();

                            // A new particle starts at the start values plus the emit offsets, and
                            // it approaches the end values only through the shared rates.
                            Particle p = new Particle(startXPosition + XEmitOffset, startYPosition + YEmitOffset, startXVelocity,
                                      startYVelocity, startScale, startColor, particleLifetime);

                            p.SetEmitter(this); // Initialize that individual Particle class emitter and use it so it can resize correctly later

                            aliveParticles.Add(p); // Puts the new particle into the alive particles list

                            timer = 1.0f / ParticleRate; // Don't change this
                        }
                    }
                    else
                    {
                        // When a burst has finished, the emitter waits out waitTime, then refills
                        // burstTimer and restarts the wait at 3 seconds. With 3 and 3, it emits
                        // for about 3 s, pauses for about 3 s and repeats. All of this runs inside
                        // the gate, so while the alive count is at the cap, neither timer moves.
                        if (waitTime > 0.0f) // Wait for the certain amounts of time for repeatable one-burst particle emissions
                        {
                            waitTime -= elapsedTime;
                        }
                        else // After you're done waiting, reset the times and be ready to attack!
                        {
                            burstTimer = OriginalBurstTime;
                            waitTime = 3.0f;
                        }
                    }
                }
                else // Emitter mode, boot up the emitter and it will emit until the particles are all dead
                {
                    // Looping mode emits one particle each time the interval elapses, limited only
                    // by the gate above.
                    if (timer < 0.0f)
                    {
                        Particle p = new Particle(startXPosition + XEmitOffset, startYPosition + YEmitOffset, startXVelocity,
                                  startYVelocity, startScale, startColor, particleLifetime);

                        p.SetEmitter(this); 

                        aliveParticles.Add(p);

                        timer = 1.0f / ParticleRate; // Don't change this
                    }
                }
            }

            for (int i = 0; i < aliveParticles.Count; ++i) // Countdown in lifetime, adjust position and change color
            {
                // These rates are per second, so they are scaled by elapsedTime. Particle.Update
                // then applies velocity scaled by elapsedTime.
                aliveParticles[i].XPosition += xPositionRate * elapsedTime;
                // Position moves both by the position rate here and by velocity in
                // Particle.Update. With a rate of 50 and an X velocity of 10, X moves 60 units per
                // second.
                aliveParticles[i].YPosition += yPositionRate * elapsedTime;
                aliveParticles[i].XVelocity += xVelocityRate * elapsedTime;
                aliveParticles[i].YVelocity += yVelocityRate * elapsedTime;
                aliveParticles[i].Scale += scaleRate * elapsedTime;
                int[] temp = new int[4];
                // The colour is StartColor plus colorRate times the particle's age, and the cast
                // truncates toward zero. Start alpha 255 with a rate of -51 gives 204 after 1 second.
                float age = ParticleLifetime - aliveParticles[i].Plifetime;
                // Age comes from the particle's remaining lifetime rather than being accumulated,
                // so colour does not drift with frame timing. Age is taken before Particle.Update
                // below subtracts this frame, so the colour trails the movement by one frame.
                temp[0] = StartColor.A + (int) (colorRate[0] * age);
                temp[1] = StartColor.R + (int) (colorRate[1] * age);
                temp[2] = StartColor.G + (int) (colorRate[2] * age);
                temp[3] = StartColor.B + (int) (colorRate[3] * age);

                // Clamping keeps each channel in the 0-255 range that Color.FromArgb requires,
                // since it throws outside that range. For example, a raw value of -3 becomes 0 and
                // 260 becomes 255.
                for (int j = 0; j != 4; ++j) // Cap the max value at 255 and the least at 0
                {
                    if (temp[j] > 255)
                        temp[j] = 255;
                    else if (temp[j] < 0)
                        temp[j] = 0;
                }

                aliveParticles[i].PColor = Color.FromArgb(temp[0],temp[1],temp[2],temp[3]);
                // Particle.Update subtracts elapsedTime from the remaining lifetime and moves the
                // particle by its velocity times elapsedTime.
                aliveParticles[i].Update(elapsedTime);

                // A particle whose lifetime has just reached zero was still moved and recoloured
                // this frame. It is moved to the dead list only after that.
                if (aliveParticles[i].Plifetime <= 0.0f) // Checks to see if the particle is dead or not
                {
                    Particle p = aliveParticles[i];
                    // List.Remove drops the first matching reference, which is the particle at
                    // index i.
                    aliveParticles.Remove(p); // Remove that particle from the alive list
                    deadParticles.Add(p); // Put that particle in the dead list to be reused
                    --i; // The next particle has moved into this index
                }
            }
        }
        #endregion
    }
}
