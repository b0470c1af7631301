/*
 * Wraps a Unity GUIStyle built from an XML style description and exposes its settings to script.
 * Parse reads the font, the background id and text colour for each state, the offsets, alignment,
 * wrapping, clipping and fixed sizes, then builds the style and registers it with the document.
 * Background ids and alignment live in plain fields and only reach the GUIStyle in Update, which
 * resolves ids through the parent document. Update must therefore run after Parse and after any
 * script change to them. CalculateHeight and CalculateSize measure an element's content with this
 * style, and Dispose returns the font taken in the constructor.
 */
using System;
using System.Xml;

using UnityEngine;

using Image = Explorer.Document.Content.Image;

namespace Explorer.Document.Interface
{
    // ------------------------------------------------------------------------
    [Serializable]
    public class Style : Component
    {
        #region statics...
        private static Style _none = null;
        /// <summary>
        /// Shared style with no document, whose GUIStyle is swapped for GUIStyle.none. Because
        /// parentDocument is null, Update leaves it untouched.
        /// </summary>
        [EcmaScript.ExposedMember] public static Style none { get { if (_none == null) { _none = new Style("none", null, "Futura", 12); _none.style = GUIStyle.none; } return _none; } }
        private static GUISkin _tempSkin;
        /// <summary>
        /// If the resource is missing, Resources.Load returns null, so every access tries the load
        /// again.
        /// </summary>
        [EcmaScript.ExposedMember] public static GUISkin tempSkin { get { if (_tempSkin == null) { _tempSkin = (GUISkin)(Resources.Load("Common/Gui/temp"));} return _tempSkin; } }
        #endregion

        /// <summary>
        /// Most properties below read and write this object directly, so their changes show at
        /// once. The image ids and the two alignment ints wait for Update.
        /// </summary>
        private GUIStyle style;
        public GUIStyle guiStyle { get { return style; } }
        /// <summary>
        /// Holds only an id. Update turns it into a texture through the parent document.
        /// </summary>
        [EcmaScript.ExposedMember] public string normalBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color normalTextColor { get { return style.normal.textColor; } set { style.normal.textColor = value; } }
        [EcmaScript.ExposedMember] public string hoverBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color hoverTextColor { get { return style.hover.textColor; } set { style.hover.textColor = value; } }
        [EcmaScript.ExposedMember] public string activeBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color activeTextColor { get { return style.active.textColor; } set { style.active.textColor = value; } }
        [EcmaScript.ExposedMember] public string focusedBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color focusedTextColor { get { return style.focused.textColor; } set { style.focused.textColor = value; } }

        /// <summary>
        /// The On variants map to GUIStyle's onNormal, onHover, onActive and onFocused states,
        /// which Unity uses while a control is on, for example a checked toggle.
        /// </summary>
        [EcmaScript.ExposedMember] public string normalOnBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color normalOnTextColor { get { return style.onNormal.textColor; } set { style.onNormal.textColor = value; } }
        [EcmaScript.ExposedMember] public string hoverOnBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color hoverOnTextColor { get { return style.onHover.textColor; } set { style.onHover.textColor = value; } }
        [EcmaScript.ExposedMember] public string activeOnBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color activeOnTextColor { get { return style.onActive.textColor; } set { style.onActive.textColor = value; } }
        [EcmaScript.ExposedMember] public string focusedOnBackgroundImageId = String.Empty;
        [EcmaScript.ExposedMember] public Color focusedOnTextColor { get { return style.onFocused.textColor; } set { style.onFocused.textColor = value; } }

        public GUIStyleState normal { get { return style.normal; } set { style.normal = value; } }
        public GUIStyleState hover { get { return style.hover; } set { style.hover = value; } }
        public GUIStyleState active { get { return style.active; } set { style.active = value; } }
        public GUIStyleState focused { get { return style.focused; } set { style.focused = value; } }

        public GUIStyleState normalOn { get { return style.onNormal; } set { style.onNormal = value; } }
        public GUIStyleState hoverOn { get { return style.onHover; } set { style.onHover = value; } }
        public GUIStyleState activeOn { get { return style.onActive; } set { style.onActive = value; } }
        public GUIStyleState focusedOn { get { return style.onFocused; } set { style.onFocused = value; } }

        [EcmaScript.ExposedMember] public RectOffset backgroundBorders { get { return style.border; } set { style.border = value; } }
        [EcmaScript.ExposedMember] public RectOffset backgroundOverflow { get { return style.overflow; } set { style.overflow = value; } }
        [EcmaScript.ExposedMember] public RectOffset externalPadding { get { return style.margin; } set { style.margin = value; } }
        [EcmaScript.ExposedMember] public RectOffset internalPadding { get { return style.padding; } set { style.padding = value; } }

        /// <summary>
        /// ConvertTextAlignment turns these into a TextAnchor during Update, and only the sign
        /// counts. Values other than -1, 0 and 1 still set the anchor but skip the contentOffset
        /// step in Update.
        /// </summary>
        [EcmaScript.ExposedMember] public int horizontalTextAlignment = 0; //-1 = Left, 0 = Center, 1 = Right
        [EcmaScript.ExposedMember] public int verticalTextAlignment = 0;   //-1 = Top, 0 = Center, 1 = Bottom
        [EcmaScript.ExposedMember] public ImagePosition imagePosition { get { return style.imagePosition; } set { style.imagePosition = value; } }

        [EcmaScript.ExposedMember] public bool wordWrap { get { return style.wordWrap; } set { style.wordWrap = value; } }
        /// <summary>
        /// True maps to TextClipping.Clip and false to Overflow. The getter reports true only for
        /// Clip.
        /// </summary>
        [EcmaScript.ExposedMember] public bool clipping { get { return style.clipping == TextClipping.Clip; } set { style.clipping = value ? TextClipping.Clip : TextClipping.Overflow; } }

        /// <summary>
        /// Passed straight to fixedWidth and fixedHeight, where Unity treats 0 as no fixed size.
        /// </summary>
        [EcmaScript.ExposedMember] public float forcedWidth { get { return style.fixedWidth; } set { style.fixedWidth = value; } }
        [EcmaScript.ExposedMember] public float forcedHeight { get { return style.fixedHeight; } set { style.fixedHeight = value; } }

        [EcmaScript.ExposedMember] public bool doStretchHorizontally { get { return style.stretchWidth; } set { style.stretchWidth = value; } }
        [EcmaScript.ExposedMember] public bool doStretchVertically { get { return style.stretchHeight; } set { style.stretchHeight = value; } }

        /// <summary>
        /// The font is acquired with this GUIStyle as its owner and released in Dispose. If
        /// FontManager returns null, the style keeps Unity's default font, the fontSize argument is
        /// ignored and rich text stays off.
        /// </summary>
        public Style(string id, Document parentDocument, string fontName, int fontSize) : base(id, parentDocument)
        {
            style = new GUIStyle();
            style.name = id;

            Font font = FontManager.Get().Acquire(fontName, style);
            if (font != null)
            {
                style.font = font;
                style.fontSize = fontSize;
                style.richText = true;
            }
        }

        public static Style Parse(Common.Xml.XmlElement rootElem, Document document)
        {
            // A missing id gives an empty string.
            string id = Common.Xml.XmlParser.ParseStringAttribute("id", rootElem, String.Empty);
            // These defaults are used when there is no font element, or when it lacks a name or
            // size attribute.
            string fontName = "Futura";
            int fontSize = 12;

            if (rootElem.HasElem("font"))
            {
                Common.Xml.XmlElement subElem = rootElem.GetFirstElem("font");

                fontName = Common.Xml.XmlParser.ParseStringAttribute("name", subElem, fontName);
                fontSize = Common.Xml.XmlParser.ParseIntAttribute("size", subElem, fontSize);
            }

            Style style = new Style(id, document, fontName, fontSize);

            // For each state, the background and textColor attributes are optional. A missing one
            // keeps the current value: an empty id, or the GUIStyle's default colour.
            if (rootElem.HasElem("normal"))
            {               
                style.normalBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("normal"), style.normalBackgroundImageId);
                style.normal.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("normal"), style.normal.textColor);
            }

            if (rootElem.HasElem("hover"))
            {
                style.hoverBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("hover"), style.hoverBackgroundImageId);
                style.hover.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("hover"), style.hover.textColor);
            }

            if (rootElem.HasElem("active"))
            {
                style.activeBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("active"), style.activeBackgroundImageId);
                style.active.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("active"), style.active.textColor);
            }

            if (rootElem.HasElem("focused"))
            {
                style.focusedBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("focused"), style.focusedBackgroundImageId);
                style.focused.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("focused"), style.focused.textColor);
            }

            if (rootElem.HasElem("normalOn"))
            {
                style.normalOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("normalOn"), style.normalOnBackgroundImageId);
                style.normalOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("normalOn"), style.normalOn.textColor);
            }

            if (rootElem.HasElem("hoverOn"))
            {
                style.hoverOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("hoverOn"), style.hoverOnBackgroundImageId);
                style.hoverOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("hoverOn"), style.hoverOn.textColor);
            }

            if (rootElem.HasElem("activeOn"))
            {
                style.activeOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("activeOn"), style.activeOnBackgroundImageId);
                style.activeOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("activeOn"), style.activeOn.textColor);
            }

            if (rootElem.HasElem("focusedOn"))
            {
                style.focusedOnBackgroundImageId = Common.Xml.XmlParser.ParseStringAttribute("background", rootElem.GetFirstElem("focusedOn"), style.focusedOnBackgroundImageId);
                style.focusedOn.textColor = Common.Xml.XmlParser.ParseColorAttribute("textColor", rootElem.GetFirstElem("focusedOn"), style.focusedOn.textColor);
            }


            // Each of these replaces the whole RectOffset rather than merging with the old one, so
            // sides the element leaves out take whatever ParseRectOffsetElement gives them.
            if (rootElem.HasElem("backgroundBorders"))
            {
                style.backgroundBorders = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("backgroundBorders"));
            }
            if (rootElem.HasElem("backgroundOverflow"))
            {
                style.backgroundOverflow = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("backgroundOverflow"));
            }
            if (rootElem.HasElem("externalPadding"))
            {
                style.externalPadding = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("externalPadding"));
            }
            if (rootElem.HasElem("internalPadding"))
            {
                style.internalPadding = Common.Xml.XmlParser.ParseRectOffsetElement(rootElem.GetFirstElem("internalPadding"));
            }

            if (rootElem.HasElem("imagePosition"))
            {
                Common.Xml.XmlElement subElem = rootElem.GetFirstElem("imagePosition");
                // Compared after trimming and lower-casing, so "ImageAbove" matches. An unknown
                // type keeps the GUIStyle's current imagePosition.
                string type = subElem.GetAttr("type").Trim().ToLower();

                if (type == "imageleft") { style.imagePosition = ImagePosition.ImageLeft; }
                else if (type == "imageabove") { style.imagePosition = ImagePosition.ImageAbove; }
                else if (type == "imageonly") { style.imagePosition = ImagePosition.ImageOnly; }
                else if (type == "textonly") { style.imagePosition = ImagePosition.TextOnly; }
            }

            if (rootElem.HasElem("textAlignment"))
            {
                Common.Xml.XmlElement subElem = rootElem.GetFirstElem("textAlignment");

                if (subElem.HasAttr("horizontal"))
                {
                    string horizontal = subElem.GetAttr("horizontal").Trim();
                    // Accepts a word or a number, where "+1" and "1" both mean right. Any other
                    // value leaves the field at its default 0, which is centre.
                    if (horizontal.ToLower() == "left" || horizontal == "-1") { style.horizontalTextAlignment = -1; }
                    else if (horizontal.ToLower() == "center" || horizontal == "0") { style.horizontalTextAlignment = 0; }
                    else if (horizontal.ToLower() == "right" || horizontal == "+1" || horizontal == "1") { style.horizontalTextAlignment = 1; }
                }

                if (subElem.HasAttr("vertical"))
                {
                    string vertical = subElem.GetAttr("vertical").Trim();
                    // The XML numbers run opposite to the field here. "-1", "bottom" or "lower"
                    // store 1, which means bottom, and "+1", "1", "top" or "upper" store -1, which
                    // means top. For example vertical="-1" with horizontal="left" ends up as
                    // TextAnchor.LowerLeft.
                    if (vertical.ToLower() == "lower" || vertical.ToLower() == "bottom" || vertical == "-1") { style.verticalTextAlignment = 1; }
                    else if (vertical.ToLower() == "middle" || vertical.ToLower() == "center" || vertical == "0") { style.verticalTextAlignment = 0; }
                    else if (vertical.ToLower() == "upper" || vertical.ToLower() == "top" || vertical == "+1" || vertical == "1") { style.verticalTextAlignment = -1; }
                }
            }

            if (rootElem.HasElem("wordWrap"))
            {
                style.wordWrap = Common.Xml.XmlParser.ParseBoolAttribute("enabled", rootElem.GetFirstElem("wordWrap"), style.wordWrap);
            }

            if (rootElem.HasElem("clipping"))
            {
                // Goes through the bool clipping property, so both the default and the result pass
                // through the Clip/Overflow mapping.
                style.clipping = Common.Xml.XmlParser.ParseBoolAttribute("enabled", rootElem.GetFirstElem("clipping"), style.clipping);
            }

            if (rootElem.HasElem("forcedWidth"))
            {
                // The attribute names differ: forcedWidth reads "width" and forcedHeight reads
                // "height".
                style.forcedWidth = Common.Xml.XmlParser.ParseFloatAttribute("width", rootElem.GetFirstElem("forcedWidth"), style.forcedWidth);
            }

            if (rootElem.HasElem("forcedHeight"))
            {
                style.forcedHeight = Common.Xml.XmlParser.ParseFloatAttribute("height", rootElem.GetFirstElem("forcedHeight"), style.forcedHeight);
            }

            // The style is registered with the document before it is returned. Its backgrounds and
            // alignment are still unapplied until Update runs.
            document.AddToDocument(style);

            return style;
        }

        /// <summary>
        /// Only runs with a document, so the shared none style is skipped. All eight textures are
        /// looked up again on every call, so an id changed from script takes effect on the next
        /// Update, and an id with no image clears that state's background.
        /// </summary>
        public override void Update()
        {
            if (parentDocument != null)
            {
                normal.background = GetTexture2DFromId(normalBackgroundImageId);
                hover.background = GetTexture2DFromId(hoverBackgroundImageId);
                active.background = GetTexture2DFromId(activeBackgroundImageId);
                focused.background = GetTexture2DFromId(focusedBackgroundImageId);
                normalOn.background = GetTexture2DFromId(normalOnBackgroundImageId);
                hoverOn.background = GetTexture2DFromId(hoverOnBackgroundImageId);
                activeOn.background = GetTexture2DFromId(activeOnBackgroundImageId);
                focusedOn.background = GetTexture2DFromId(focusedOnBackgroundImageId);
                 
                // For example, horizontal 1 with vertical -1 gives UpperRight.
                style.alignment = ConvertTextAlignment(horizontalTextAlignment, verticalTextAlignment);

                // Pushes the text down by baseline plus ascend, plus 0.75 for top, 2.75 for centre
                // or 5.75 for bottom, rounded to whole pixels. For example, baseline 3, ascend 9
                // and centre give round(14.75) = 15. With no font, or an alignment outside -1 to
                // 1, the offset is left as it was.
                if (style.font != null)
                {
                    float baseline = FontManager.Get().GetBaseline(style.font, style.fontSize);
                    float ascend = FontManager.Get().GetAscend(style.font, style.fontSize);

                    if (verticalTextAlignment == 0)
                        style.contentOffset = new Vector2(0, Mathf.Round(baseline + ascend + 2.75f));
                    else if (verticalTextAlignment == -1)
                        style.contentOffset = new Vector2(0, Mathf.Round(baseline + ascend + 0.75f));
                    else if (verticalTextAlignment == +1)
                        style.contentOffset = new Vector2(0, Mathf.Round(baseline + ascend + 5.75f));
                }
            }
        }

        [EcmaScript.ExposedFunction]
        public float CalculateHeight(Element element, float width)
        {
            GUIContent content = null;

            if (element is IElementContent)
                content = (element as IElementContent).contentComponent.content;

            if (content == null)
            {
                try
                {
                    content = ElementContent.temp; //EXTREMELY bad - will break when calculating extent of more than 1 element at a time
                                                        //increase the number of constants in ElementContent, or farm the task out to a separate thread
                    content.image = null;
                    // Clearing the image first stops a previous caller's picture from being
                    // counted in this element's height.
                    content.text = element.text;
                }
                catch (ComponentNotImplementedException)
                {
                    //ignore
                    content = ElementContent.empty;
                }
            }

            // The style field is used without a null check, so this must not be called after
            // Dispose.
            return style.CalcHeight(content, width);
        }

        [EcmaScript.ExposedFunction]
        public Vector2 CalculateSize(Element element)
        {
            GUIContent content = null;

            if (element is IElementContent)
                content = (element as IElementContent).contentComponent.content;

            if (content == null)
            {
                try
                {
                    content = ElementContent.temp; //EXTREMELY bad - will break when calculating extent of more than 1 element at a time
                                                    //increase the number of constants in ElementContent, or farm the task out to a separate thread
                    content.image = null;
                    content.text = element.text;
                }
                catch (ComponentNotImplementedException)
                {
                    //ignore
                    content = ElementContent.empty;
                }
            }

            return style.CalcSize(content);
        }

        /// <summary>
        /// Needs parentDocument to be set, which Update checks before calling. Returns null when no
        /// image has this id, which clears that state's background.
        /// </summary>
        private Texture2D GetTexture2DFromId(string id)
        {
            Image image = parentDocument.GetImageById(id);
            if (image != null)
                return image.texture;

            return null;
        }

        /// <summary>
        /// Only the sign of each argument is tested. For example (5, -3) gives UpperRight, and (0,
        /// 7) gives LowerCenter.
        /// </summary>
        private static TextAnchor ConvertTextAlignment(int horizontal, int vertical)
        {
            if (horizontal < 0) //left
            {
                if (vertical < 0) //top
                    return TextAnchor.UpperLeft;
                else if (vertical == 0) //center
                    return TextAnchor.MiddleLeft;
                else //bottom
                    return TextAnchor.LowerLeft;
            }
            else if (horizontal == 0) //center
            {
                if (vertical < 0) //top
                    return TextAnchor.UpperCenter;
                else if (vertical == 0) //center
                    return TextAnchor.MiddleCenter;
                else //bottom
                    return TextAnchor.LowerCenter;
            }
            else //right
            {
                if (vertical < 0) //top
                    return TextAnchor.UpperRight;
                else if (vertical == 0) //center
                    return TextAnchor.MiddleRight;
                else //bottom
                    return TextAnchor.LowerRight;
            }
        }
        /// <summary>
        /// The disposed flag makes repeat calls do nothing. The font must be released before style
        /// is set to null, because the release passes the same GUIStyle that acquired it. After
        /// this, every property that reads style would throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (style.font != null)
                    FontManager.Get().Release(style.font, style);

                
                style = null;

                base.Dispose(disposing);
            }
        }
    }
}
