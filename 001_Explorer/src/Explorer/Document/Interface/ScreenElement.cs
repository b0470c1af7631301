/*
 * Acts as a single root element for the whole screen, and its size is worked out on every read
 * from the current display settings rather than stored. Get creates the one instance the first
 * time it is called. Width picks the Omnity subwindow size, the full screen width while parameters
 * are being read, or half the width for side-by-side stereo. Height ignores stereo. Both setters
 * do nothing.
 */
using UnityEngine;

namespace Explorer.Document.Interface
{
    // ------------------------------------------------------------------------
    public class ScreenElement : Element
    {
        #region statics...
        private static ScreenElement _instance = null;
        public static Element Get()
        {
            if (_instance == null)
            {
                _instance = new ScreenElement();
            }
            return _instance;
        }
        /// <summary>
        /// Shared by width and height, so the warning is logged at most once per run, whichever
        /// size is read first.
        /// </summary>
        public static bool MWarningShown = false;
        #endregion

        private ScreenElement() : base("screen", null, null) 
        {            
            this.color = Color.white;
            aggregateAlpha = 1.0f;
        }

        public override float width
        {
            get
            {
                if (SettingsManager.useOmnity)
                {
                    if (!MWarningShown)
                    {
                        MWarningShown = true;
                        Debug.LogWarning("MESSAGE TO ALEX FROM JORDAN, you need to pick the correct code path depending on what camera is drawing this particular gui element.");
                    }

                    return Omnity.anOmnity.windowInfo.subwindowWidthPixels;
                }

                // During either parameter stage the stereo checks are skipped and the full screen
                // width is used.
                if (Application.Get().init == Application.InitializationState.FIRSTPARAMETERS
                    || Application.Get().init == Application.InitializationState.PARAMETERS)
                {
                    return Screen.width;
                }

                // Side-by-side stereo gives each eye half the screen, using integer division (1920
                // gives 960, and 1921 also gives 960). Anaglyph draws both eyes into one
                // full-width image, so it keeps the full width.
                if (Application.Get().mainCamera.isUsingStereoscopic && !Application.Get().mainCamera.isUsingAnaglyphic)
                {
                    return Screen.width / 2;
                }

                return Screen.width;
            }
            // The setter is empty, so an assigned width is dropped and the next read recomputes
            // it.
            set
            {
            }
        }

        public override float height
        {
            get
            {
                if (SettingsManager.useOmnity)
                {
                    if (!MWarningShown)
                    {
                        MWarningShown = true;
                        Debug.LogWarning("MESSAGE TO ALEX FROM JORDAN, you need to pick the correct code path depending on what camera is drawing this particular gui element.");
                    }

                    return Omnity.anOmnity.windowInfo.subwindowHeightPixels;
                }

                return Screen.height;
            }
            set
            {
            }
        }
    }
}
