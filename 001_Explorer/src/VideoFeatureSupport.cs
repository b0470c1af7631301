/*
 * Reports a STATUS for each of three video paths from videoEnabled plus runtime checks, sums them
 * up as text and picks the default video file extension. Setting videoEnabled to false makes every
 * status NOT_SUPPORTED and every default extension null.
 */
using Norralin.Fluid;
using Explorer;

public static class VideoFeatureSupport {
    public static bool videoEnabled = true;
    /// <summary>
    /// The negative values mean the path could work but cannot be used right now.
    /// </summary>
    public enum STATUS {WRONG_RENDERER_BUT_SUPPORTED=-2, NOT_INSTALLED_BUT_SUPPORTED=-1, NOT_SUPPORTED=0, SUPPORTED=1};

    public static STATUS AVProSupport {
        get {
            if (!videoEnabled) {
                return STATUS.NOT_SUPPORTED;
            }
            // Any non-null result from GetOrMakeSingleton counts as installed.
            if (AVProManagerExtensions.GetOrMakeSingleton() != null) {
                return STATUS.SUPPORTED;
            }
            return STATUS.NOT_INSTALLED_BUT_SUPPORTED;
        }
    }
    public static STATUS DDSSupport {
        get {
            if (!videoEnabled) {
                return STATUS.NOT_SUPPORTED;
            }
            if (DDSPluginOGL.isCorrectRenderingEngine) {
                return STATUS.SUPPORTED;
            }
            return STATUS.WRONG_RENDERER_BUT_SUPPORTED;
        }
    }
    public static STATUS OGVSupport {
        get {
            if (!videoEnabled) {
                return STATUS.NOT_SUPPORTED;
            }
            return STATUS.SUPPORTED;
        }
    }

    public static string FeatureList {
        get {
            // Example: with video on, AVPro installed and DDS on the right renderer, this gives
            // "videoEnabled:true;OGVStatus:SUPPORTED;DDSStatus:SUPPORTED;AVProStatus:SUPPORTED;".
            return "videoEnabled:" + (videoEnabled ? "true" : "false") + ";OGVStatus:" + OGVSupport.ToString() + ";DDSStatus:" + DDSSupport.ToString() + ";AVProStatus:" + AVProSupport.ToString() + ";";
        }
    }

    public static string Default_GUIVIDEOEXT {
        get {
            if (videoEnabled) {
                // AVPro wins when available; otherwise OGV, which is SUPPORTED whenever video is
                // on, so null only comes back when video is disabled.
                if (AVProSupport == STATUS.SUPPORTED) {
                    return "wmv";
                }
                if (OGVSupport == STATUS.SUPPORTED) {
                    return "ogv";
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Sphere video uses the same extension choice as GUI video.
    /// </summary>
    public static string Default_SPHEREVIDEOEXT {
        get {
            return Default_GUIVIDEOEXT;
        }
    }
}
