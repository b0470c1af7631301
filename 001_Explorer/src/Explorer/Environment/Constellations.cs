/*
 * Downloads a binary file of constellation figures from a URL and draws each figure as thin line
 * quads around the camera, plus a text label. The constructor creates the root GameObject and
 * queues the download; the callback parses every record, builds one child object per constellation
 * with one quad mesh per segment, and then publishes the array, which makes isReady true.
 * isVisible switches the renderers and label flags of all figures at once. UpdatePositions, while
 * ready and visible, moves the quad corners to the camera-relative directions of their stars. Each
 * label separately decides, on every main-camera update, whether to show, where on screen, and
 * whether a picked scene object hides it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common;
using Explorer.Objects;
using UnityEngine;

namespace Explorer.Environment
{
    public class Constellations : IIdentifiable
    {
        /// <summary>
        /// One figure: star positions, segments stored as pairs of star indices, and parallel
        /// arrays gos, meshFilters, meshes, renderers and verts with one entry per segment. Being a
        /// struct, a copy shares those arrays but carries its own _enabled value.
        /// </summary>
        private struct Constellation
        {
            private bool _enabled;
            public string name;
            public Color color;
            public Vector3[] stars;
            /// <summary>
            /// Entries 2k and 2k+1 are the star indices of segment k; for example {0,1,1,2} draws
            /// star 0 to star 1 and star 1 to star 2.
            /// </summary>
            public int[] segments;
            public GameObject mainGo;
            public GameObject[] gos;
            public MeshFilter[] meshFilters;
            public Mesh[] meshes;
            public MeshRenderer[] renderers;
            private Vector3[][] verts;
            private ConstellationLabel label;

            /// <summary>
            /// Two triangles (0,1,2) and (1,2,3) over the corners n1-w, n1+w, n2-w, n2+w written by
            /// Update form one quad; every mesh shares this array.
            /// </summary>
            private static int[] indicies = new int[] { 0, 1, 2, 1, 2, 3 };

            /// <summary>
            /// Needs name, color, stars and segments already set. Every quad starts with four zero
            /// corners and a disabled renderer until Update and Enable act on it.
            /// </summary>
            public void Initialize(string shaderName, string textureName, Transform parent)
            {
                mainGo = new GameObject((name != null) ? name : "constellation");
                mainGo.transform.parent = parent;
                mainGo.layer = 9;

                // One child per segment: six index entries give three quads.
                gos = ArrayUtil<GameObject>.Create(segments.Length / 2);
                meshFilters = ArrayUtil<MeshFilter>.Create(gos.Length);
                meshes = ArrayUtil<Mesh>.Create(gos.Length);
                renderers = ArrayUtil<MeshRenderer>.Create(gos.Length);
                verts = ArrayUtil<Vector3[]>.Create(gos.Length);

                for (int i = 0; i < gos.Length; i++)
                {
                    gos[i] = new GameObject(i.ToString());
                    gos[i].transform.parent = mainGo.transform;
                    gos[i].layer = 9;

                    meshFilters[i] = gos[i].AddComponent<MeshFilter>();
                    // Reading MeshFilter.mesh gives this filter its own mesh instance, so each
                    // quad's later vertex writes affect only that quad.
                    meshes[i] = meshFilters[i].mesh;

                    renderers[i] = gos[i].AddComponent<MeshRenderer>();
                    renderers[i].material = new Material(Shader.Find(shaderName));
                    renderers[i].material.mainTexture = Resources.Load(textureName) as Texture;

                    verts[i] = new Vector3[4] {
                        Vector3.zero,
                        Vector3.zero,
                        Vector3.zero,
                        Vector3.zero
                    };

                    // Colours, uvs and normals are the same for all four corners and are never
                    // rewritten; Update changes only the vertex positions.
                    Color[] colors = new Color[verts[i].Length];
                    for (int j = 0; j < colors.Length; j++)
                    {
                        colors[j] = Color.gray;
                    }

                    Vector2[] uvs = new Vector2[verts[i].Length];
                    for (int j = 0; j < uvs.Length; j++)
                    {
                        uvs[j] = Vector2.zero;
                    }

                    Vector3[] normals = new Vector3[verts[i].Length];
                    for (int j = 0; j < normals.Length; j++)
                    {
                        normals[j] = Vector3.up;
                    }

                    meshes[i].vertices = verts[i];
                    meshes[i].normals = normals;
                    meshes[i].uv = uvs;
                    meshes[i].colors = colors;
                    meshes[i].triangles = indicies;

                    // Each segment has its own material, and each gets the constellation colour as
                    // its tint.
                    renderers[i].material.SetColor("_TintColor", color);

                    renderers[i].enabled = false;
                }

                // The label sits at the mean of the star positions, e.g. stars (0,0,0) and (2,4,6)
                // give (1,2,3).
                Vector3 labelPosition = Vector3.zero;

                for (int i = 0; i < stars.Length; i++)
                {
                    labelPosition += stars[i];
                }

                label = new ConstellationLabel(labelPosition / stars.Length, (name != null) ? name : "Unknown", mainGo.transform);

                _enabled = false;
            }

            public void Update(Camera.Camera explorerCamera)
            {
                if (_enabled)
                {
                    return;
                }

                // Stars are taken relative to the camera's transform origin, so the figure is
                // drawn as seen from that point.
                Vector3 origin = (Vector3)explorerCamera.transformOrigin;

                for (int i = 0; i < segments.Length / 2; i++)
                {
                    Vector3 s1 = stars[segments[i * 2]] - origin;
                    Vector3 s2 = stars[segments[i * 2 + 1]] - origin;

                    // If the squared length overflows a float, magnitude is infinity and dividing
                    // by it would give a zero direction, so it is capped at 1E+20 and the result
                    // renormalised. Normal case: star (3,4,0) with origin at zero gives magnitude
                    // 5 and n1 (0.6,0.8,0).
                    float magnitude = s1.magnitude;
                    if (float.IsInfinity(magnitude))
                    {
                        magnitude = 1E+20f;
                    }
                    Vector3 n1 = s1 / magnitude;
                    if (magnitude == 1E+20f)
                    {
                        n1.Normalize();
                    }

                    magnitude = s2.magnitude;
                    if (float.IsInfinity(magnitude))
                    {
                        magnitude = 1E+20f;
                    }
                    Vector3 n2 = s2 / magnitude;
                    if (magnitude == 1E+20f)
                    {
                        n2.Normalize();
                    }

                    // w is perpendicular to both the segment direction and n1, scaled to 0.001, so
                    // each quad is 0.002 wide on the unit sphere around the origin; if both stars
                    // lie in the same direction the cross product is zero, normalized stays zero,
                    // and the quad collapses to a line.
                    Vector3 w = 0.001f * Vector3.Cross(n2 - n1, n1).normalized;

                    verts[i][0] = n1 - w;
                    verts[i][1] = n1 + w;
                    verts[i][2] = n2 - w;
                    verts[i][3] = n2 + w;

                    meshes[i].vertices = verts[i];
                    meshes[i].triangles = indicies;
                    // Bounds are recomputed because the vertices moved; Unity culls renderers by
                    // their bounds, so stale bounds could hide a visible quad.
                    meshes[i].RecalculateBounds();
                }
            }

            /// <summary>
            /// The renderers array is a reference shared by every copy of the struct, so enabling
            /// through a copy still turns the quads on in the scene.
            /// </summary>
            public void Enable()
            {
                _enabled = true;
                foreach (UnityEngine.Renderer r in renderers)
                {
                    r.enabled = _enabled;
                }
                label.enabled = true;
            }

            public void Disable()
            {
                _enabled = false;
                foreach (UnityEngine.Renderer r in renderers)
                {
                    r.enabled = _enabled;
                }
                label.enabled = false;
            }
        }

        /// <summary>
        /// Screen label for one figure, anchored at a fixed position under the figure's object; its
        /// Label changes only through the ManualUpdate calls made here.
        /// </summary>
        private class ConstellationLabel : AbstractObject
        {
            public bool enabled;

            private Label label;

            private Transform parent;
            private string name = "Unknown";
            private Vector3 position = Vector3.zero;

            public ConstellationLabel(Vector3 position, string name, Transform parent)
            {
                this.position = position;
                this.name = name;
                this.parent = parent;

                label = new Label(name, parent);
                // With manual updates only, every path through PostCameraUpdate ends in
                // ManualUpdate so the label takes on the state set just before it.
                label.updateManuallyOnly = true;
                label.ChangeFont("HelveticaNeueBold", 14);
                label.originPosition = this.parent.position;
                label.originUp = this.parent.transform.up;
                label.position = this.position;
                label.scale = 500000;
                label.flipX = true;
            }

            /// <summary>
            /// Acts only for the camera whose id is "main"; the hidden branch clears the text and
            /// still calls ManualUpdate so the cleared state is applied.
            /// </summary>
            public override void PostCameraUpdate(Camera.Camera explorerCamera)
            {
                if (explorerCamera.id != "main")
                {
                    return;
                }

                if (!enabled || !explorerCamera.settings.doShowConstellationLabels)
                {
                    label.DisableRender();
                    label.guiText.text = string.Empty;
                    label.is3DActive = false;
                    label.ManualUpdate(explorerCamera);
                    return;
                }

                label.EnableRender();

                // Sphere and dome views both make the label 3D and align its up with the camera;
                // flat leaves both unchanged; any other mode logs an error and carries on.
                switch (SettingsManager.Get().viewMode)
                {
                    case SettingsManager.ViewMode.SPHERE:
                        label.is3DActive = true;
                        label.originUp = explorerCamera.transform.up;
                        break;
                    case SettingsManager.ViewMode.DOME:
                        label.is3DActive = true;
                        label.originUp = explorerCamera.transform.up;
                        break;
                    case SettingsManager.ViewMode.FLAT:
                        break;
                    default:
                        L.LogError("Unexpected view mode " + SettingsManager.Get().viewMode);
                        break;
                }

                Rect viewPortRect = explorerCamera.pixelViewport;

                UnityEngine.Camera unityCamera = Application.Get().primaryCamera;
                
                Vector3 objectPositionShifted;
                double objectDistanceFromShiftedOrigin;
                float scale, errorScale;
                WorldTransform.Transform(position, explorerCamera.transformOrigin,
                    out objectPositionShifted, out objectDistanceFromShiftedOrigin,
                    out scale, out errorScale);

                Vector3 pointOnScreen = unityCamera.WorldToViewportPoint(objectPositionShifted);
                // Snaps to the exact viewport centre when within 1.5 pixels of it: with a
                // 1000-pixel-wide viewport the threshold is 0.0015, so x = 0.501 becomes 0.5.
                if (Mathf.Abs(pointOnScreen.x - 0.5f) <= 1.5f / viewPortRect.width
                    && Mathf.Abs(pointOnScreen.y - 0.5f) <= 1.5f / viewPortRect.height)
                {
                    pointOnScreen.x = 0.5f;
                    pointOnScreen.y = 0.5f;
                }

                Vector3 closestPickLocation;
                SystemObject foundSceneObject;
                // The label is hidden when a pick at its screen point finds a scene object whose
                // pick location has a magnitude below the scale given by WorldTransform.Transform.
                if (explorerCamera.ViewportPick(pointOnScreen, false, out closestPickLocation, out foundSceneObject)
                        && closestPickLocation.magnitude < scale)
                {
                    label.isActive = false;
                    label.is3DActive = false;
                    label.DisableRender();
                    label.guiText.text = string.Empty;
                    label.ManualUpdate(explorerCamera);
                    return;
                }
                
                // Visible path: text, screen position and the camera's label colour are set before
                // the single ManualUpdate.
                label.isActive = true;
                label.is3DActive = true;
                label.displayText = name;
                label.normalizedScreenPosition = pointOnScreen;
                label.additionalText = null;
                label.color = explorerCamera.settings.constellationLabelColor;
                label.ManualUpdate(explorerCamera);
            }
        }

        private string _id;
        private string _url;

        /// <summary>
        /// Stays null until the download callback finishes parsing; isReady tests exactly that.
        /// </summary>
        private Constellation[] contellations;

        private bool _isVisible;
        private GameObject gameObject;

        /// <summary>
        /// The root object is made before the download is queued, so the callback always has a
        /// parent transform for the figures.
        /// </summary>
        public Constellations(string id, string url)
        {
            _id = id;
            _url = url;

            SetupGameObject();
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, url, null, OnConstellationsDownloadDone,
                                              null, 3, false, false, null);
        }
        public string id
        {
            get { return _id; }
        }
        public string url
        {
            get { return _url; }
        }
        public bool isReady
        {
            get { return this.contellations != null; }
        }
        /// <summary>
        /// The setter acts only when the value changes, and it walks contellations, so changing it
        /// before isReady throws NullReferenceException.
        /// </summary>
        public bool isVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    if (value)
                    {
                        foreach (Constellation c in contellations)
                        {
                            c.Enable();
                        }
                    }
                    else
                    {
                        foreach (Constellation c in contellations)
                        {
                            c.Disable();
                        }
                    }
                }
            }
        }

        private void SetupGameObject()
        {
            gameObject = new GameObject(_id);
            gameObject.layer = 9;
        }

        /// <summary>
        /// Record layout: one byte name length and that many UTF-8 bytes; four bytes R, G, B, A;
        /// one byte star count, then three little-endian floats per star; one byte segment count,
        /// then two star-index bytes per segment. Single bytes cap a figure at 255 stars, 255
        /// segments and indices 0 to 255.
        /// </summary>
        private void OnConstellationsDownloadDone(Download download, WWW webObject)
        {
            List<Constellation> contellations = new List<Constellation>();
            MemoryStream ms = new MemoryStream(webObject.bytes);
            BinaryReader br = new BinaryReader(ms);

            // Records are read back to back until PeekChar reports the end of the stream.
            while (br.PeekChar() != -1)
            {
                Constellation cons = new Constellation();

                cons.name = Encoding.UTF8.GetString(br.ReadBytes(br.ReadByte()));
                // Each channel byte maps to 0..1, e.g. 255 gives 1.0 and 51 gives 0.2.
                cons.color = new Color(br.ReadByte() / 255f, br.ReadByte() / 255f, br.ReadByte() / 255f, br.ReadByte() / 255f);
                cons.stars = new Vector3[br.ReadByte()];
                for (int i = 0; i < cons.stars.Length; i++)
                {
                    cons.stars[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                }
                cons.segments = new int[br.ReadByte() * 2];
                for (int i = 0; i < cons.segments.Length; i++)
                {
                    cons.segments[i] = br.ReadByte();
                }
                cons.Initialize("Particles/Additive", "Common/Textures/WhitePixel", this.gameObject.transform);

                contellations.Add(cons);
            }
            br.Close();
            ms.Close();

            // The array is assigned only after every record is parsed, so isReady stays false for
            // the whole parse.
            this.contellations = contellations.ToArray();
            // _isVisible starts false, so this usually changes nothing; Initialize already left
            // every renderer disabled.
            isVisible = false;

            Application.Get().triggerConstellationUpdate = true;
        }

        /// <summary>
        /// Does nothing until the figures are downloaded and isVisible has been set true.
        /// </summary>
        public void UpdatePositions(Camera.Camera explorerCamera)
        {
            if (isReady && _isVisible)
            {
                foreach (Constellation c in contellations)
                {
                    c.Update(explorerCamera);
                }
            }
        }
    }
}
