// FontManager.cs
// Provides line size info for a font

using EcmaScript;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Explorer
{
    /// <summary>
    /// Keeps one loaded Font per name, shared by the GUIStyles and GUITexts that acquire it.
    /// Acquire loads the font from Resources/Fonts and measures its baseline, ascend and descend on
    /// first use. Each Release drops one owner. When no owner remains, the asset is unloaded and
    /// forgotten, so a later Acquire loads and measures it again.
    /// </summary>
    public class FontManager
    {
        /// <summary>
        /// A font stays loaded while either owner set is non-empty. The sets make each owner count
        /// only once.
        /// </summary>
        private class FontInfo
        {
            public Font font;
            public float baseline;
            public float ascend;
            public float descend;
            public HashSet<GUIStyle> styles = new HashSet<GUIStyle>();
            public HashSet<GUIText> texts = new HashSet<GUIText>();
        }

        // Constructor/Destructor
        private FontManager()
        {
            fonts = new Dictionary<string, FontInfo>();
        }

        /// <summary>
        /// Glyphs are requested and measured at this size, and the Get methods return those values
        /// whatever size they are given.
        /// </summary>
        private static int referenceSize = 16;

        // Singleton implementation
        private static FontManager instance;

        // Managing instance getter
        public static FontManager Get()
        {
            if( instance == null ) { instance = new FontManager(); }
            return instance;
        }

        private Dictionary<string, FontInfo> fonts;
        /// <summary>
        /// Scratch objects reused by every CalculateScreenSize call. style is set here and never
        /// reassigned, so the two-argument overload always measures with a default GUIStyle.
        /// </summary>
        private GUIContent content = new GUIContent();
        private GUIStyle style = new GUIStyle();

        public Font Acquire( string fontName, GUIStyle style )
        {
            FontInfo info = null;
            if( ! fonts.ContainsKey(fontName) ) {
                info = AddNewFontInfo(fontName);
            }
            else {
                info = fonts[fontName];
            }
            // Acquiring again with an owner that is already registered logs a message and returns
            // null without registering anything, so the caller receives no font.
            if( info.styles.Contains(style) ) {
                Console.Log(
                    "Font " + fontName + " trying to acquire twice with same GUIStyle " + style.name + ". ",
                    false);
                return null;
            }
            info.styles.Add(style);
            return info.font;
        }

        public Font Acquire( string fontName, GUIText text )
        {
            FontInfo info = null;
            if (!fonts.ContainsKey(fontName)) {
                info = AddNewFontInfo(fontName);
            }
            else {
                info = fonts[fontName];
            }
            if (info.texts.Contains(text)) {
                Console.Log(
                    "Font " + fontName + " trying to acquire twice with same GUIText " + text.name + ". ",
                    false);
                return null;
            }
            info.texts.Add(text);
            return info.font;
        }

        public void Release( Font font, GUIStyle style ) {
            // Entries are keyed by the name passed to Acquire but are looked up here by the
            // asset's own name. Release therefore finds the entry only when the two names agree.
            if( ! fonts.ContainsKey(font.name) ) {
                Console.Log(
                    "Font " + font.name + " not found when trying to release. ",
                    false);
                return;
            }
            FontInfo info = fonts[font.name];
            // Removing an owner that was never added changes nothing. The font is unloaded only
            // when both sets are empty.
            info.styles.Remove(style);
            if( info.styles.Count == 0 && info.texts.Count == 0 ) {
                Resources.UnloadAsset(info.font); // EXPERIMENTAL! Might not work!
                fonts.Remove(font.name);
            }
        }

        public void Release( Font font, GUIText text ) {
            if( ! fonts.ContainsKey(font.name) ) {
                Console.Log(
                    "Font " + font.name + " not found. ",
                    false);
                return;
            }
            FontInfo info = fonts[font.name];
            info.texts.Remove(text);
            if( info.styles.Count == 0 && info.texts.Count == 0 ) {
                Resources.UnloadAsset(info.font);   // EXPERIMENTAL! Might not work!
                fonts.Remove(font.name);
            }
        }

        public float GetBaseline( Font font, int size ) {
            if( !fonts.ContainsKey(font.name) ) {
                Console.Log("Font " + font.name + " not found. ", false);
                // An unknown font logs a message and reports 0 rather than throwing.
                return 0;
            }
            return fonts[font.name].baseline;
        }

        public float GetAscend( Font font, int size ) {
            if ( !fonts.ContainsKey(font.name) ) {
                Console.Log( "Font " + font.name + " not found. ", false );
                return 0;
            }
            return fonts[font.name].ascend;
        }

        public float GetDescend( Font font, int size ) {
            if ( !fonts.ContainsKey(font.name) ) {
                Console.Log( "Font " + font.name + " not found. ", false );
                return 0;
            }
            return fonts[font.name].descend;
        }

        public Vector2 CalculateScreenSize( string fontName, string text, GUIStyle style ) {
            content.text = text;
            if( style != null ) {
                // Measures with the given style's own settings, and returns a zero size when no
                // style is given.
                return style.CalcSize(content);
            }
            return Vector2.zero;
        }

        public Vector2 CalculateScreenSize( string fontName, string text ) {
            content.text = text;
            if (style != null) {
                return style.CalcSize(content);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Registered as the font's texture rebuild callback; it does nothing.
        /// </summary>
        private void OnTexturesChanged()
        {
        }

        private FontInfo AddNewFontInfo( string fontName )
        {
            FontInfo info = new FontInfo();
            // Resources.Load gives null for a missing asset. The exception is thrown before the
            // entry is stored, so the next Acquire tries the load again.
            info.font = Resources.Load("Fonts/" + fontName) as Font;
            if( info.font == null ) {
                throw new Exception("Error, font name '" + fontName + "' could not be loaded.");
            }
            info.font.textureRebuildCallback = OnTexturesChanged;
            // Stored before PopulateFontMetrics runs, because that method looks the entry up by
            // name.
            fonts[fontName] = info;
            PopulateFontMetrics(fontName);
            return info;
        }

        private void PopulateFontMetrics( string fontName )
        {
            FontInfo info = fonts[fontName];
            string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            // Asks the font to put these letters into its texture at the reference size, so
            // GetCharacterInfo can return their metrics.
            info.font.RequestCharactersInTexture(alphabet, referenceSize);

            Dictionary<float, int> ycounts = new Dictionary<float, int>();

            float maxYmin = float.NegativeInfinity;
            float minYmax = float.PositiveInfinity;
            foreach( char c in alphabet ) {
                CharacterInfo charInfo;
                bool characterInfoAvailable = info.font.GetCharacterInfo(c, out charInfo, referenceSize);
                // Letters without glyph info are skipped in every statistic.
                if( characterInfoAvailable ) {
                    float ymax = charInfo.vert.yMax;
                    float ymin = charInfo.vert.yMin;

                    // HACK: Baseline-characters only (experimental)
                    if( "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefhiklmnoprstuvwxz".Contains("" + c) ) {
                        // The list leaves out g, j, q and y. Each yMax among the remaining letters
                        // is tallied so the most common one can be found.
                        if (ycounts.ContainsKey(ymax)) {
                            ycounts[ymax] += 1;
                        }
                        else {
                            ycounts[ymax] = 1;
                        }
                    }
                    // Across all 52 letters, maxYmin keeps the largest yMin and minYmax keeps the
                    // smallest yMax.
                    if( ymin > maxYmin ) {
                        maxYmin = ymin;
                    }
                    if( ymax < minYmax ) {
                        minYmax = ymax;
                    }
                }
            }

            // Determine baseline
            int maxCount = 0;
            // The most frequent yMax becomes the baseline; on a tie, the first pair met in
            // enumeration keeps it. With no glyph info at all, baseline stays 0 and both ascend
            // and descend become negative infinity.
            foreach( KeyValuePair<float, int> pair in ycounts ) {
                if( pair.Value > maxCount ) {
                    maxCount = pair.Value;
                    info.baseline = pair.Key;
                }
            }

            // Example: a baseline of 10, a largest yMin of 22 and a smallest yMax of 6 give an
            // ascend of 12 and a descend of 4.
            info.ascend = maxYmin - info.baseline;
            info.descend = info.baseline - minYmax;
        }
    
    } // class FontManager
} // namespace Explorer
