// InterfaceManager.cs
// Organizes all user interface elements and rendering on top of explorerCamera

using System.Collections.Generic;
using Explorer;
using Explorer.Document.Interface;
using EcmaScript;
using UnityEngine;

namespace Explorer
{
    /// <summary>
    /// Singleton holding per-frame interface state for immediate-mode GUI: the hovered document and
    /// element, the tooltip, the cursor choice and a stack of drawing offsets.
    /// UpdateTooltipAndRollover reads GUI.tooltip after the controls are drawn. UpdateCursor draws
    /// the cursor and clears the hand-cursor request, so that request must be renewed every frame.
    /// </summary>
    public class InterfaceManager
    {
        public struct TickerMessage
        {
            string message;
            float alpha;
        }

        // Constructor/Destructor
        private InterfaceManager()
        {
            offsetStack = new Stack<Vector2>();
        }

        // Private
        private string _forcedTooltip = string.Empty;
        private string _hoverDocument = string.Empty;
        private string _hoverElement = string.Empty;
        private string _tooltip = string.Empty;

        /// <summary>
        /// Set only through HandCursor. Unlike _forceHandCursor, it is not cleared each frame.
        /// </summary>
        private bool enableHandCursor;
        private bool _forceHandCursor;
        [ExposedMember]
        public bool enableTargetCursor;
        private bool _forceTargetCursor;

        /// <summary>
        /// Sum of every offset currently on the stack.
        /// </summary>
        private Vector2 _currentOrigin = Vector2.zero;

        private Texture2D handCursorTexture;
        private Texture2D targetCursorTexture;

        // Flags
        [ExposedMember]
        public bool isVisible = true;
        [ExposedMember]
        public bool objectsAreClickable = true;
        [ExposedMember]
        public bool showCursor = true;
        [ExposedMember]
        public bool showTooltips = true;

        [ExposedMember]
        public string hoverDocument { get { return _hoverDocument; } }
        [ExposedMember]
        public string hoverElement { get { return _hoverElement; } }
        [ExposedMember]
        public string tooltip { get { return _tooltip; } }

        [ExposedFunction]
        public bool IsHoveringOverElement( Element element )
        {
            // Matches only when both the document id and the element id parsed from the tooltip
            // equal those of the element.
            return _hoverDocument == element.parentDocument.id && _hoverElement == element.id;
        }

        [ExposedMember]
        public bool hasHover { get { return _hoverDocument != string.Empty && _hoverElement != string.Empty; } }

        // Explorer offset for relative rendering
        private Stack<Vector2> offsetStack;
        [ExposedMember]
        public Vector2 currentOrigin { get { return _currentOrigin; } }

        // Manager instance
        private static InterfaceManager instance = null;

        // Managing instance getter
        public static InterfaceManager Get()
        {
            if( instance == null ) { instance = new InterfaceManager(); }
            return instance;
        }

        // Properties
        public bool forceHandCursor {
            get { return _forceHandCursor; }

            set {
                // While the global default-cursor setting is on, any assignment stores false.
                if ( Application.Get().isGlobalForceDefaultCursor ) {
                    _forceHandCursor = false;
                    return;
                }
                _forceHandCursor = value;
            }
        }

        [ExposedFunction]
        public void HandCursor( bool cursorVal )
        {
            // Nothing changes when both flags already equal cursorVal. Passing true also turns
            // showCursor back on if it was off; passing false never hides the cursor.
            if( enableHandCursor != cursorVal || forceHandCursor != cursorVal ) {
                if( showCursor == false ) {
                    showCursor = cursorVal;
                }
                enableHandCursor = cursorVal;
                // Goes through the setter, so the global default-cursor setting can still keep the
                // force flag false.
                forceHandCursor = cursorVal;
            }
        }

        [ExposedMember]
        public bool forceTargetCursor {
            get { return _forceTargetCursor; }
            set { _forceTargetCursor = value; }
        }

        // Call at end of rendering pass
        public void UpdateCursor()
        {
            // Uses Event.current and GUI drawing, so it must run inside a GUI pass. The hand
            // cursor takes priority over the target cursor, and the system cursor is hidden while
            // either is drawn. Each texture is loaded once, on first use, and drawn 16 by 16
            // pixels with its left edge 5 pixels left of the pointer.
            if( this.showCursor ) {
                if( _forceHandCursor && enableHandCursor ) {
                    Screen.showCursor = false;
                    if( handCursorTexture == null ) {
                        handCursorTexture = Resources.Load("Interface/Common/hand_cursor") as Texture2D;
                    }
                    Vector2 pos = Event.current.mousePosition;
                    GUI.DrawTexture(new Rect(pos.x - 5, pos.y, 16, 16), handCursorTexture);
                }
                else if (_forceTargetCursor && enableTargetCursor) {
                    Screen.showCursor = false;
                    if (targetCursorTexture == null) {
                        targetCursorTexture = Resources.Load("Interface/Eoe/control_panel/telescope_target") as Texture2D;
                    }
                    Vector2 pos = Event.current.mousePosition;
                    GUI.DrawTexture(new Rect(pos.x - 5, pos.y, 16, 16), targetCursorTexture);
                }
                else {
                    Screen.showCursor = true;
                }
            }
            else {
                Screen.showCursor = false;
            }
            // The hand request lasts one frame. The target force flag is not cleared here.
            _forceHandCursor = false;
        }

        // IM run
        public string forcedTooltip {
            get { return _forcedTooltip; }

            set {
                // Also sets the visible tooltip at once. It is applied again on the next
                // UpdateTooltipAndRollover and then cleared.
                _forcedTooltip = value;
                _tooltip = value;
            }
        }

        public void UpdateTooltipAndRollover()
        {
            string hoverText = GUI.tooltip;
            // Expects "document#element#tooltip": "doc#zoom#Zoom in" gives doc, zoom and "Zoom
            // in". A tooltip with no '#', or with extra '#' characters, clears all three.
            string[] parts = hoverText.Split( new char[] { '#' } );
            if( parts.Length == 3 ) {
                _hoverDocument = parts[0];
                _hoverElement = parts[1];
                _tooltip = parts[2];
            }
            else {
                _hoverDocument = string.Empty;
                _hoverElement = string.Empty;
                _tooltip = string.Empty;
            }

            if (_forcedTooltip != string.Empty) {
                _tooltip = _forcedTooltip;
            }
            _forcedTooltip = string.Empty;
        }

        public void PushOffset( Vector2 offset )
        {
            _currentOrigin += offset;
            // Each push must be matched by a PopOffset, and popping an empty stack throws
            // InvalidOperationException. Pushing (10,20) and then (5,5) gives an origin of
            // (15,25), and one pop returns it to (10,20).
            offsetStack.Push(offset);
        }
        
        public void PopOffset()
        {
            _currentOrigin -= offsetStack.Pop();
        }

        [ExposedFunction]
        public Rect TransformRectToScreen( Rect rect ) 
        {
            // Only the position moves; width and height are kept.
            rect.x += _currentOrigin.x;
            rect.y += _currentOrigin.y;
            return rect;
        }

        public void AddMessageToTicker( string message ) 
        {

        }
        
        [ExposedMember]
        public int GUIbutton { get {
            // On the macOS player, control plus left click is reported as button 1, the right
            // button.
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer &&
                Event.current.control && Event.current.button == 0) {
                return 1;
            }
            return Event.current.button;
        } } // To account for non-standard mouse buttons
    
    } // class InterfaceManager

} // namespace Explorer
