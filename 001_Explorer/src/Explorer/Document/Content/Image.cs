/*
 * Holds a Texture2D for document content, obtained in one of three ways. It is loaded at once from
 * Unity Resources, downloaded from a URL through DownloadManager, or loaded lazily from an asset
 * bundle once that bundle is present. Parse picks the way from the element's attributes and
 * assigns _url after construction. Readers that go through texture, isReady or GetBaseTexture call
 * CheckBundle first, so a bundle image fills in as soon as its bundle loads. Textures not flagged
 * as from Resources are destroyed on Reload and Dispose. Static properties hand out shared
 * single-pixel images created on first use.
 */
using System;
using System.Xml;
using XmlElement = Common.Xml.XmlElement;
using UnityEngine;
using EcmaScript;
using Common;
using Common.Xml;

namespace Explorer.Document.Content {
    /// Image Element
    [Serializable]
    public class Image : BaseImage, IDownloadProgress {
        [ExposedMember]
        public bool loadedFromResources {
            get { return _loadedFromResources; }
        }

        [ExposedMember]
        public bool loadedFromBundle {
            get { return _loadedFromBundle; }
        }

        /// <summary>
        /// Holds a download URL, a Resources path or a bundle resource path, depending on how the
        /// image was made.
        /// </summary>
        protected string _url = "";

        /// <summary>
        /// Parse passes true here for bundle images too, so they also count as from Resources and
        /// this class never destroys their textures.
        /// </summary>
        private bool _loadedFromResources = false;
        private bool _loadedFromBundle = false;
        private Texture2D _texture;

        public Image(string id, Document parentDocument, Texture2D texture, bool loadedFromResources)
			: base(id, parentDocument)
		{
            type = Type.Image;

            _texture = texture;
            _loadedFromResources = loadedFromResources;
        }

        public Image(string id, Document parentDocument, string url)
			: base(id, parentDocument)
		{
            type = Type.Image;

            // The download goes to the front of the queue at high priority; the texture arrives
            // later in OnImageDownloadDone.
            DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, url, null, 
                new DownloadDoneDelegate(OnImageDownloadDone),
                new DownloadFailDelegate(OnImageDownloadFail));
        }

        /// <summary>
        /// Bundle path: no texture is loaded here; CheckBundle loads it from _url, which Parse
        /// assigns after construction.
        /// </summary>
        public Image(string id, Document parentDocument, string resource, bool loadedFromResources)
			: base(id, parentDocument)
        {
            type = Type.Image;
            _loadedFromResources = loadedFromResources;
            _loadedFromBundle = true;
        }

        #region IDownloadProgress Implementation

        public bool isDownloadDone {
            get { 
                // Resource-loaded images, including bundle images made by Parse, report done at
                // once; otherwise done means a texture exists, checked through the texture getter
                // so a bundle load may happen here.
                if (loadedFromResources) {
                    return true;
                }
                return texture != null; 
            }
        }

        public float downloadProgress {
            get {
                if (loadedFromResources) {
                    return 1.0f;
                }
                // Progress is looked up by URL in DownloadManager.
                return DownloadManager.Get().GetDownloadProgress(url);
            }
        }

        #endregion

        [ExposedMember]
        public string url {
            get { return _url; }
            set { _url = value; }
        }

        [ExposedMember]
        public Texture2D texture {
            // Reading the texture may trigger a bundle load first.
            get {
                CheckBundle();
                return _texture;
            }
        }

		[ExposedMember]
		public override int width
		{
			get {
				// Reads the field without CheckBundle, so a bundle image reports 0 until something
				// else loads it.
				if (_texture != null)
				{
					return _texture.width;
				}
				else
				{
					return 0;
				}
			}
		}
		
		[ExposedMember]
		public override int height {
			get {
				if (_texture != null)
				{
					return _texture.height;
				}
				else
				{
					return 0;
				}
			}
		}

        public override Texture GetBaseTexture() {
            return texture;
        }

        [ExposedFunction]
        public void CheckBundle() {
            // Only bundle images still lacking a texture do anything here; all others return at
            // once.
            if (_loadedFromBundle && _texture == null) {
                // Bundle not loaded yet: leave the texture null and try again on a later call.
                if (!Application.Get().assetBundles.assetBundleOfResourceIsLoaded(_url)) {
                    return;
                }

                _texture = Application.Get().assetBundles.loadResource(_url) as Texture2D;

                if (_texture == null) {
                    // A failed load turns the bundle flag off, so later calls stop retrying and
                    // isReady stays false.
                    _loadedFromBundle = false;
                }
            }
        }

        [ExposedMember]
        public override bool isReady {
            get {
                CheckBundle();
                return (_texture != null);
            }
        }

        public static Image Parse(XmlElement rootElem, Document document) {
            string id = XmlParser.ParseStringAttribute("id", rootElem, "");
            string url = XmlParser.ParseUrlAttribute("url", rootElem, "");
            string resource = XmlParser.ParseStringAttribute("resource", rootElem, "");

            // A resource attribute takes precedence over url; with neither, or with no id, null is
            // returned.
            if (id != "" && ( url != "" || resource != "")) {
                Image image = null;
                if (resource != "") {
                    // Paths under this prefix are treated as bundle resources and loaded lazily.
                    if (resource.StartsWith("Assets/Downloads/")) {
                        image = new Image(id, document, resource, true);
                    }
                    else {
                        Texture2D texture = Resources.Load(resource) as Texture2D;
                        // A missing resource is logged, but the Image is still created, with a
                        // null texture and isReady false.
                        if (texture == null) {
                            Console.Get().Write("Could not load resource '" + resource + "' from the engine", false);
                        }
                        image = new Image(id, document, texture, true);
                    }
                    image._url = resource;
                } else {
                    image = new Image(id, document, url);
                    image._url = url;
                }

                return image;
            }
            return null;
        }

        [ExposedFunction]
        public void Reload(string url) {
            if (!_loadedFromResources) {
                // Textures not flagged as from Resources are destroyed before being replaced.
                GameObject.Destroy(_texture);
            }
            _texture = null;
            if (!_loadedFromResources) {
                // The URL goes through Application.ProcessUrl before the download, and the
                // processed form is stored as _url.
                _url = Application.Get().ProcessUrl(url);

                DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, _url, null,
                    new DownloadDoneDelegate(OnImageDownloadDone),
                    new DownloadFailDelegate(OnImageDownloadFail));
            } else if (!loadedFromBundle) {
                // Resources image: loaded synchronously by path; a null result is logged and kept
                // as the texture.
                this._url = url;
                _texture = Resources.Load(url) as Texture2D;
                if (_texture == null) {
                    Console.Get().Write("Could not load resource '" + url + "' from the engine", false);
                }                
            } else {
                // _loadedFromBundle true
                this._url = url;
                // Bundle image: loaded directly by path, without first checking that its bundle is
                // loaded.
                _texture = Application.Get().assetBundles.loadResource(_url) as Texture2D;
            }
        }

        [ExposedFunction]
        public void setUrl(string urlToLoad) {
            // Changes only the stored path; nothing loads until Reload or a bundle check.
            this._url = urlToLoad;
        }
        
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                // The texture is destroyed whether or not disposing is true, while the field is
                // cleared only when disposing.
                if (!_loadedFromResources) {
                    GameObject.Destroy(_texture);
                }

                if (disposing) {
                    _texture = null;
                }
            }

            base.Dispose(disposing);
        }

        private void OnImageDownloadDone(Download download, WWW webObject) {
            // When a texture already exists, the download is written into it through the texture
            // getter instead of replacing it.
            if (_texture != null) {
                L.Log("Fixing a potential memory leak here please check this before deleting this debug statement...");
                webObject.LoadImageIntoTexture(texture);
            } else {
                // First download: take the texture the WWW object produced.
                _texture = webObject.texture;
            }
        }

        public void OnImageDownloadFail(Download download) {
            Console.Get().Write("Error downloading image: " + download.url, false);
        }

        /// <summary>
        /// Backing fields for the shared single-pixel images; each is created on first access and
        /// then reused.
        /// </summary>
        static private Image _clear = null;
        static private Image _white = null;
        static private Image _black = null;
        static private Image _transparent80 = null;
        static private Image _transparent60 = null;
        static private Image _transparent40 = null;
        static private Image _transparent20 = null;
        static private Image _transparent75 = null;
        static private Image _transparent50 = null;
        static private Image _transparent25 = null;

        [ExposedMember]
        static public Image clear {
            get {
                if (_clear == null) {
                    // Made with no parent document and flagged as from Resources, so disposing it
                    // never destroys the shared texture.
                    _clear = new Image("clear", null, Resources.Load("Common/Textures/ClearPixel") as Texture2D, true);
                }
                return _clear;
            }
        }

        [ExposedMember]
        static public Image white {
            get {
                if (_white == null) {
                    _white = new Image("white", null, Resources.Load("Common/Textures/WhitePixel") as Texture2D, true);
                }
                return _white;
            }
        }

        [ExposedMember]
        static public Image black {
            get {
                if (_black == null) {
                    _black = new Image("black", null, Resources.Load("Common/Textures/BlackPixel") as Texture2D, true);
                }
                return _black;
            }
        }

        [ExposedMember]
        static public Image transparent80 {
            get {
                if (_transparent80 == null) {
                    _transparent80 = new Image("transparent80", null, Resources.Load("Common/Textures/TransparentPixel80") as Texture2D, true);
                }
                return _transparent80;
            }
        }
        
        [ExposedMember]
        static public Image transparent60 {
            get {
                if (_transparent60 == null) {
                    _transparent60 = new Image("transparent60", null, Resources.Load("Common/Textures/TransparentPixel60") as Texture2D, true);
                }
                return _transparent60;
            }
        }
        
        [ExposedMember]
        static public Image transparent40 {
            get {
                if (_transparent40 == null) {
                    _transparent40 = new Image("transparent40", null, Resources.Load("Common/Textures/TransparentPixel40") as Texture2D, true);
                }
                return _transparent40;
            }
        }

        [ExposedMember]
        static public Image transparent20 {
            get {
                if (_transparent20 == null) {
                    _transparent20 = new Image("transparent20", null, Resources.Load("Common/Textures/TransparentPixel20") as Texture2D, true);
                }
                return _transparent20;
            }
        }
        [ExposedMember]
        static public Image transparent75 {
            get {
                if (_transparent75 == null) {
                    _transparent75 = new Image("transparent75", null, Resources.Load("Common/Textures/TransparentPixel75") as Texture2D, true);
                }
                return _transparent75;
            }
        }
        [ExposedMember]
        static public Image transparent50 {
            get {
                if (_transparent50 == null) {
                    _transparent50 = new Image("transparent50", null, Resources.Load("Common/Textures/TransparentPixel50") as Texture2D, true);
                }
                return _transparent50;
            }
        }
        [ExposedMember]
        static public Image transparent25 {
            get {
                // The first read loads the texture and later reads return the cached Image, as
                // with the other shared images.
                if (_transparent25 == null) {
                    _transparent25 = new Image("transparent25", null, Resources.Load("Common/Textures/TransparentPixel25") as Texture2D, true);
                }
                return _transparent25;
            }
        }
    }
}
