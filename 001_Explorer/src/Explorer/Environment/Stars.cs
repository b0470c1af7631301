// Stars
// Stars using bright particles on a sphere.

using UnityEngine;
using EcmaScript;
using Explorer;
using System;
using System.IO;

namespace Explorer.Environment
{
    /// <summary>
    /// Draws a downloaded star catalogue as two additive particles per star, placed on a unit
    /// sphere around the emitter. The constructor builds the renderer and emitter and queues the
    /// download. The completion handler parses the catalogue and creates the particles, and only
    /// then does isReady become true. For each camera, UpdatePositionsAndBrightnesses should run
    /// before UpdateSizes, because sizes are scaled by the lerp value that the position pass stores
    /// in each star. Before the first position pass lerp is 0, so every size comes out as 0.
    /// </summary>
    public class Stars
    {
    
        // Internal structures
        private struct Star
        {
            public float mag;
            public float absMag;
            /// <summary>
            /// Per-star size factor written by UpdatePositionsAndBrightnesses, already clamped to
            /// the range minimumSize to maximumSize. UpdateSizes and the alpha formulas read it.
            /// </summary>
            public float lerp;
            public float absLerp;
            public Color color;
            public Vector3 position;
            /// <summary>
            /// Length of the catalogue position from the catalogue origin, computed once at import.
            /// The per-camera distance is computed separately on every update.
            /// </summary>
            public float distance;
        };
 
        // Constructor/Destructor
        public Stars( string id, string url )
        {
            _id = id;
            _url = url;
            // Field initializers run before this body, so the scaling is applied once per instance
            // to the default of 2.0: a multiplier of 1.5 gives a minimum of 3.0. This happens
            // before any update pass can read minimumSize for its clamp.
            minimumSize *= SettingsManager.Get().minStarBrightnessMultiplier;
            SetupGameObject();
            // The catalogue arrives later through OnStarsDownloadDone. Until then stars is null,
            // isReady is false and both update methods return without doing anything. isVisible
            // already works, because SetupGameObject created the renderer.
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, url, null,
                new DownloadDoneDelegate(OnStarsDownloadDone), null, 3, false, false, null);

        }

        // Public constant parameters
        public float minimumSize = 2.0f; // At full brightness, in pixels
        public float maximumSize = 7.5f; // At full brightness, in pixels
        /// <summary>
        /// The size multipliers are applied in UpdateSizes and the alpha multipliers in
        /// UpdatePositionsAndBrightnesses. Glow values go to even particles and dot values to odd
        /// ones.
        /// </summary>
        public float glowSizeMultiplier = 1.0f;
        public float dotSizeMultiplier = 0.25f;
        public float glowAlphaMultiplier = 1.0f;
        public float dotAlphaMultiplier = 1.0f;
    
        // Private implementation
        private string _id;
        private string _url;
        private Star[] stars = null;
        /// <summary>
        /// Set to 2 when the catalogue finishes loading and decremented by every position pass with
        /// no lower bound. It reaches 0 after two passes and keeps going negative after that.
        /// </summary>
        private int _initialUpdateCount;
        private GameObject gameObject = null;
        private ParticleRenderer particleRenderer = null;
        private ParticleEmitter emitter;
        /// <summary>
        /// Particle 2i is the glow of star i and 2i+1 its dot. Edits to this array reach the
        /// emitter only when it is assigned back to emitter.particles, which every method that
        /// changes it does at its end.
        /// </summary>
        private Particle[] particles = null;


        // Properties

        public string id { get { return _id; } }
        public string url { get { return _url; } }
        public bool isReady { get { return stars != null; } }
        public bool isVisible { get { return particleRenderer.enabled; } set { particleRenderer.enabled = value; } }
        public int initialUpdateCount { get { return _initialUpdateCount; } }
        /// <summary>
        /// Reads particles, which stays null until the download finishes, so count is valid only
        /// once isReady is true.
        /// </summary>
        public int count { get { return particles.Length; } }
        
        // Set up Unity objects to draw particles
        private void SetupGameObject()
        {
            gameObject = new GameObject(_id);
            gameObject.layer = 9;

            // Add a "particle renderer" with the required properties
            particleRenderer = gameObject.AddComponent<ParticleRenderer>();
            // A very large maximum keeps the renderer from capping particle size on screen, so
            // sizes come only from UpdateSizes.
            particleRenderer.maxParticleSize = 100000000.0f;
            // Additive blending adds the light of each star's glow and dot onto whatever lies
            // behind them.
            particleRenderer.material.shader = Shader.Find("Particles/Additive");
            particleRenderer.material.mainTexture = (Texture2D)Resources.Load("Common/Textures/GradientBall");
            particleRenderer.material.SetColor("_Main",Color.white);

            // Anchor the renderer onto a particle emitter so Unity doesn't barf when it sees null particles (!!)
            emitter = (ParticleEmitter)gameObject.AddComponent("EllipsoidParticleEmitter");
            // With emission off and zero velocities, the emitter never creates or moves particles
            // by itself; particles exist only through Emit in CreateStarParticles. useWorldSpace
            // false keeps their positions relative to this object.
            emitter.emit = false;
            emitter.minSize = 1.0f;
            emitter.maxSize = 1.0f;
            emitter.minEnergy = 0.0f;
            emitter.maxEnergy = 0.0f;
            emitter.minEmission = 0.0f;
            emitter.maxEmission = 1.0f;
            emitter.localVelocity = Vector3.zero;
            emitter.rndVelocity = Vector3.zero;
            emitter.useWorldSpace = false;
        }

        // Called OnCompleted of the .stars file download
        private void OnStarsDownloadDone(Download download, WWW webObject)
        {
            // The order matters: CreateStarParticles sizes the particle count from stars, and
            // InitializeStarColors writes into particles. If ImportStars throws, stars is still
            // null, so the instance stays not ready.
            ImportStars(webObject.bytes);
            CreateStarParticles();
            InitializeStarColors();
            _initialUpdateCount = 2;
        }

        private void ImportStars(byte[] byteArray)
        {
            MemoryStream memoryStream = new MemoryStream(byteArray);
            BinaryReader reader = new BinaryReader(memoryStream);
            // BinaryReader reads little-endian, so the data starts with a 32-bit little-endian
            // star count followed by fixed 23-byte records.
            int numStars = reader.ReadInt32();
            // Each star record holds two magnitudes, three color bytes and a position: 23 bytes
            const int starRecordSize = 4 + 4 + 3 + 12;
            // The count is checked against the bytes left after the header before anything is
            // allocated. With 1000 bytes left at most 43 records fit, so a count of 44, or any
            // negative count, closes the reader and stream and throws.
            if (numStars < 0 || numStars > (memoryStream.Length - memoryStream.Position) / starRecordSize) {
                reader.Close();
                memoryStream.Close();
                throw new InvalidDataException("Star count " + numStars + " does not match the catalogue size.");
            }
            stars = new Star[numStars];
            float magAvg = 0.0f;
            float absMagAvg = 0.0f;
            float invDistMagAvg = 0.0f;
            float invDistAbsMagAvg = 0.0f;
            for( int i=0; i < stars.Length; i++ ) {
                Star star = new Star();
                magAvg += star.mag = reader.ReadSingle();
                absMagAvg += star.absMag = reader.ReadSingle();
                // Colour bytes from 0 to 255 become values from 0 to 1, and alpha is fixed at 1; a
                // byte of 51 gives 0.2.
                star.color.r = (float)reader.ReadByte() / 255.0f;
                star.color.g = (float)reader.ReadByte() / 255.0f;
                star.color.b = (float)reader.ReadByte() / 255.0f;
                star.color.a = 1.0f;
                Vector3 position = Vector3.zero;
                position.x = reader.ReadSingle();
                position.y = reader.ReadSingle();
                position.z = reader.ReadSingle();
                star.position = position;
                star.distance = star.position.magnitude;
                invDistMagAvg += star.mag / star.distance;
                invDistAbsMagAvg += (star.absMag / star.distance);
                stars[i] = star;
            }
            absMagAvg /= stars.Length;
            magAvg /= stars.Length;
            reader.Close();
            memoryStream.Close();
        }

        private void CreateStarParticles()
        {
            // Two particles per star: One for the glow, one for the dot
            for( int i = 0; i < stars.Length*2; i++ ) {
                // All 2N particles start at the emitter origin with size 1 and colour white; the
                // later passes set their positions, colours and sizes. The array is read back only
                // after emitting, so particles holds all of them.
                emitter.Emit(Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white);
            }
            particles = emitter.particles;
        }

        private void InitializeStarColors()
        {
            for (int i = 0; i < stars.Length; i++) {
                Star star = stars[i];
                // Glow and dot both take the catalogue colour. Later passes change only their
                // alpha and keep the RGB values.
                particles[i * 2].color = star.color;
                particles[i * 2 + 1].color = star.color;
            }
            emitter.particles = particles;
        }

        /// <summary>
        /// For each star, the offset from the camera's transform origin becomes a unit direction,
        /// and its length drives an apparent magnitude, a clamped size factor and the two alphas.
        /// Colours change only for the camera whose id is "main", but positions and lerp are
        /// rewritten for every camera passed in.
        /// </summary>
        public void UpdatePositionsAndBrightnesses(Explorer.Camera.Camera explorerCamera)
        {
            if (isReady) {
                float brightness = explorerCamera.settings.starBrightness;
                Vector3 originPosition = (Vector3)explorerCamera.transformOrigin;
                Color color = Color.white;
                for (int i = 0; i < stars.Length; i++) {
                    Star star = stars[i];
                    float distance = (star.position - originPosition).magnitude;
                    // An offset so large that its length overflows to infinity gets the length
                    // 1e20 instead.
                    if (float.IsInfinity(distance)) {
                        distance = 1e20f;
                    }
                    if (distance > 0) {
                        Vector3 position = (star.position-originPosition) / distance;
                        // Dividing an overflowed offset by 1e20 does not give unit length, so this
                        // case is renormalised. Every other case already has length 1 after the
                        // division.
                        if( distance == 1e20f ) {
                            position.Normalize();
                        }
                        // Distance modulus: when distance times the constant equals 10, mag equals
                        // absMag. Each tenfold increase in distance adds 5 magnitudes, which means
                        // a dimmer star.
                        float mag = star.absMag + 5.0f * (Mathf.Log10(distance*3.2407765e-14f) - 1.0f);
                        // Example with the default limits: mag 0 gives 12.65, which is clamped
                        // down to 7.5; mag 10 gives about 1.06, which is raised to 2.0.
                        stars[i].lerp = Mathf.Max(MagnitudeToValue(mag), minimumSize);
                        stars[i].lerp = Mathf.Min(stars[i].lerp, maximumSize);

                        color = particles[i * 2].color;
                        // star is a copy taken before lerp was written, so this alpha and the dot
                        // alpha below read the array's lerp of this pass.
                        color.a = Mathf.Clamp01(stars[i].lerp * 0.015f + 0.1f * brightness) * glowAlphaMultiplier;
                        particles[i * 2].position = position;
                        if (explorerCamera.id == "main") {
                            particles[i * 2].color = color;
                        }
                        
                        color = particles[i * 2 + 1].color;
                        // Dot alpha is steeper and offset. Lerp 7.5 and brightness 1 give 1.125 -
                        // 0.7 = 0.425, while lerp 2 gives -0.4, clamped to 0, so faint stars show
                        // only their glow.
                        color.a = Mathf.Clamp01(stars[i].lerp * 0.15f - 0.7f + 0.1f * (brightness - 1.0f)) * dotAlphaMultiplier;
                        particles[i * 2 + 1].position = position;
                        if (explorerCamera.id == "main") {
                            particles[i * 2 + 1].color = color;
                        }
                    }
                    else {
                        // A star exactly at the camera origin has no direction, so both of its
                        // particles collapse to the emitter origin and lerp keeps its earlier
                        // value.
                        particles[i * 2].position = Vector3.zero;
                        particles[i * 2 + 1].position = Vector3.zero;
                    }
                }
                emitter.particles = particles;
                _initialUpdateCount--;
            }
        }

        /// <summary>
        /// Turns each star's lerp into glow and dot particle sizes for the camera's screen height
        /// and field of view. It reads lerp from the most recent UpdatePositionsAndBrightnesses, so
        /// it should run after that pass.
        /// </summary>
        public void UpdateSizes(Explorer.Camera.Camera explorerCamera)
        {
            if (isReady) {
                float screenHeight = explorerCamera.settings.starSourceHeight;                
                
                if (screenHeight <= 0.0) {
                    // A zero or negative setting is read as a negated fraction of the screen
                    // height: -0.5 on a 1080-pixel screen gives 540, and 0 gives 0.
                    screenHeight = Screen.height * -screenHeight;
                }
                // Maps the field of view linearly, so 60 gives 60 and 30 gives 30.5. The glow uses
                // a slightly larger adjusted value, 0.95 times this plus 3.
                float fovAdjust = (explorerCamera.fieldOfView / 60f) * 59f + 1;
                float glowSizeMultiplier = CameraUtil.PixelToWorldFactor(screenHeight, fovAdjust * 0.95f + 3f, 1.25f);
                float dotSizeMultiplier = CameraUtil.PixelToWorldFactor(screenHeight, fovAdjust, 1.25f);

                for( int i=0; i < stars.Length; i++ ) {
                    Star star = stars[i];                    
                    // The locals shadow the public fields of the same names, so this. picks the
                    // per-instance multipliers.
                    particles[i * 2].size = glowSizeMultiplier * star.lerp * this.glowSizeMultiplier;
                    particles[i * 2 + 1].size = dotSizeMultiplier * star.lerp * this.dotSizeMultiplier;
                }
                emitter.particles = particles;
            }
        }

        /// <summary>
        /// Exponential falloff: magnitude 0 gives 12.652574, and each step of one magnitude
        /// brighter multiplies the value by about 1.281.
        /// </summary>
        private static float MagnitudeToValue(float mag)
        {
            return 12.652574f * Mathf.Exp(-0.24773882f * mag);
        }

    } // class Stars

} // namespace Explorer.Environment
