/*
 * Streams DDS images into one Unity texture through a native OpenGL plugin. Init makes a small
 * placeholder texture, and its native handle is what the plugin writes into. Each Update loads
 * currentFrame when it differs from lastLoadedFrame, then, if asked, reads back the size the
 * plugin reports. The format is read back only through textureFormat. Outside OpenGL nothing is
 * loaded, and the owner must call Destroy to free the texture.
 */
using UnityEngine;

using System;

using System.Runtime.InteropServices;


public class DDSPluginOGL {

	[DllImport("DDSPluginOGL", EntryPoint="LoadDDSNoMipMap")]
	static extern void LoadDDSNoMipMap(string imagePath, System.IntPtr texture);
	
	[DllImport("DDSPluginOGL", EntryPoint="GetLastDDS_height")]
	static extern int GetLastDDS_height();

	[DllImport("DDSPluginOGL", EntryPoint="GetLastDDS_width")]
	static extern int GetLastDDS_width();
	
    [DllImport("DDSPluginOGL", EntryPoint = "GetLastDDS_DXT_VERSION")]
    static extern int GetLastDDS_DXT_VERSION();
		
	public bool doBugfixForTexResolution;
	public bool updateDimensionsEveryFrame;
	/// <summary>
	/// True by default so the first load reads the image size; Update clears it after one check, so
	/// later loads keep that size unless updateDimensionsEveryFrame is set.
	/// </summary>
	public bool updateDimensionsNextFrame = true;

	public int _height = -1;
	public int _width = -1;
	
	public bool useMipMaps {
		get {
			return false;
		}
	}
	
	public int height {
		get {
			return _height;
		}
	}
	
    public int width {
		get {
			return _width;
		}
	}

    public float aspectRatio {
        get {
            // Before any size is read both fields are -1, giving 1; a 1920 by 1080 image gives
            // about 1.78.
            return width / (float)height;
        }
    }

    public TextureFormat textureFormat
    {
        get
        {
            // Asks the plugin for the DXT version: 1 maps to DXT1, 5 to DXT5, and any other value
            // is logged and treated as DXT5.
            int format = GetLastDDS_DXT_VERSION();
            switch (format)
            {
                case 1:
                    return TextureFormat.DXT1;
                case 5:
                    return TextureFormat.DXT5;
                default:
                    L.Log("error dds unsupported format " + format);
                    return TextureFormat.DXT5;
            }
        }
    }

    [NonSerialized]
    public Texture2D tex;

    public DDSPluginOGL() {
        Init();
    }

    // Unity objects may only be destroyed on the main thread, so the owner calls this, not the
    // garbage collector.
    public void Destroy() {
        if(tex) {
            UnityEngine.Object.Destroy(tex);
            L.LogError("Destroy plugin memory");
        }
    }

	public string lastLoadedFrame = string.Empty;
	public string currentFrame = string.Empty;

	public void Init() {
 		if (!tex) {
       		// The 2x2 texture plus Apply gives tex a native handle before any DDS file is loaded
       		// into it.
       		tex = new Texture2D(2, 2, TextureFormat.RGB24, useMipMaps);
            tex.filterMode = FilterMode.Bilinear;
            tex.Apply();
		}       
	}

	public void Update() {
       if(PlatformExtensions.isOpenGL) { 
            if((currentFrame != lastLoadedFrame)) {
				lastLoadedFrame = currentFrame;

				LoadDDSNoMipMap(currentFrame, tex.GetNativeTexturePtr());

                if (updateDimensionsEveryFrame || updateDimensionsNextFrame)
                {
					// The size is compared before it is stored, so the resize and second load run
					// only when the reported size changes.
					if(_height != GetLastDDS_height() || _width != GetLastDDS_width()) {
						_height = GetLastDDS_height();
						_width = GetLastDDS_width();
						
						if(doBugfixForTexResolution) {
							tex.Resize(_width, _height); //Resizing needed on Android devices to initialize texture memory space
                        	tex.Apply();
							LoadDDSNoMipMap(currentFrame, tex.GetNativeTexturePtr()); //Need to load again
						}

		             }
		             updateDimensionsNextFrame = false; 
				}
			
 			}
        } else {
            L.Log("Not opengl: run with command line flag -force-opengl");
        }
	}
	

	public static bool isCorrectRenderingEngine
    {
		get  {
			return PlatformExtensions.isOpenGL;
		}
	}
}
