/*
 * Lazily builds one shared 2x2 fully transparent texture in ARGB32 format without mipmaps. The
 * same object is handed out both as a Texture2D and as a plain Texture.
 */
using UnityEngine;

//texture bits and pieces
public static class TextureExtensions
{
    static Texture _transparentTexture = null;
    public static Texture transparentTexture
    {
        get
        {
            // Unity's null check is also true after the texture is destroyed, so a destroyed cache
            // is filled again.
            if (_transparentTexture == null)
            {
                _transparentTexture = Texture2DExtensions.transparentTexture;
            }
            return _transparentTexture;
        }
    }
}

public static class Texture2DExtensions
{
    static Texture2D _transparentTexture = null;
    public static Texture2D transparentTexture
    {
        get
        {
            if (_transparentTexture == null)
            {
                _transparentTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                _transparentTexture.SetPixel(0, 0, Color.clear);
                _transparentTexture.SetPixel(1, 0, Color.clear);
                _transparentTexture.SetPixel(0, 1, Color.clear);
                _transparentTexture.SetPixel(1, 1, Color.clear);
                // SetPixel only changes the CPU-side copy; Apply uploads the clear pixels so
                // rendering uses them.
                _transparentTexture.Apply();
            }
            return _transparentTexture;
        }
    }
}
