// InputManager.cs
// Holds current input state

using EcmaScript;
using UnityEngine;

namespace Explorer
{
    /// <summary>
    /// Singleton that samples Unity input once per Update and keeps the results in fields and
    /// properties, so every reader in the same frame sees the same values. Key flags are cleared
    /// and read again. Mouse movement is either smoothed pixel deltas or Unity's mouse axes. Scroll
    /// combines the wheel with a one-shot forced value, and button states are refreshed last.
    /// </summary>
    public class InputManager
    {
        // Constructor/Destructor
        private InputManager()
        {
            // Index 0 is the left button, 1 the right and 2 the middle, following Unity's mouse
            // button numbering.
            _mouseButtonDown = new bool[3];
            _mouseButtonHeld = new bool[3];
            _mouseButtonUp = new bool[3];
            _positionAtLastMouseButtonDown = new Vector3[3];
        }

        // Manager instance
        private static InputManager instance = null;

        // Exposed variables
        [ExposedMember]
        public bool useCustomMouseMovement;
        [ExposedMember]
        public bool UCMMOOLMBD = true;
        [ExposedMember]
        public float customMouseDownElasticityFactor = 1.0f;
        [ExposedMember]
        public bool useMouseDownElasticityFactor;
        [ExposedMember]
        public bool isFreeMotionAlwaysOn;
        [ExposedMember]
        public float zoomSpeed;
        [ExposedMember]
        public float forcedZoomSpeed;
        [ExposedMember]
        public bool forceAllowZooming;

        [ExposedMember]
        public float flySpeedSetting = 1.0f;
        [ExposedMember]
        public float lookSpeedSetting = 0.75f;
        [ExposedMember]
        public float keyLookSpeedSetting = 0.30f;
        [ExposedMember]
        public float scrollSpeedSetting = 0.75f;

        [ExposedMember]
        public bool forwardKey = false;
        [ExposedMember]
        public bool backwardKey = false;
        [ExposedMember]
        public bool leftStrafeKey = false;
        [ExposedMember]
        public bool rightStrafeKey = false;
        [ExposedMember]
        public bool upStrafeKey = false;
        [ExposedMember]
        public bool downStrafeKey = false;
        [ExposedMember]
        public bool rollCounterClockwiseKey = false;
        [ExposedMember]
        public bool rollClockwiseKey = false;
        [ExposedMember]
        public bool speedUpKey = false;
        [ExposedMember]
        public bool speedDownKey = false;
        [ExposedMember]
        public bool brakeKey = false;
        [ExposedMember]
        public bool freeSpinKey = false;
        [ExposedMember]
        public bool freeMotionKey = false;
        [ExposedMember]
        public bool freeScrollKey = false;

        [ExposedMember]
        public float freeDamping = 0.5f;
        [ExposedMember]
        public float freeBraking = 4.0f;

        public bool _textInputReturnKeyHeld;
        [ExposedMember]
        public bool textInputReturnKeyHeld { get { return _textInputReturnKeyHeld; } }

        // Private "real" mouse movement measures
        private Vector3 _mousePosition = Vector3.zero;
        /// <summary>
        /// In custom mode this keeps its previous value through updates that stay below the
        /// threshold.
        /// </summary>
        private Vector3 _mouseMovement = Vector3.zero;

        // Public mouse movement measures
        public Vector3 mousePosition3 { get { return _mousePosition; } }
        public Vector3 mouseMovement3 { get { return _mouseMovement; } }
        [ExposedMember]
        public Vector2 mousePosition { get { return _mousePosition; } }

        private readonly bool[] _mouseButtonDown;   // First update cycle mouse button is down
        private readonly bool[] _mouseButtonHeld;   // First or repeated update cycle where mouse button is down
        private readonly bool[] _mouseButtonUp;     // First update cycle mouse button is up
        private readonly Vector3[] _positionAtLastMouseButtonDown;

        // Custom mouse data
        private bool customMouseMovementUnderThreshold;
        [ExposedMember]
        public Vector2 invertedMousePosition {
            // Flips y from Unity's bottom-left origin to the top-left origin of GUI coordinates: y
            // 100 on a 1080-pixel screen gives 980.
            get { return new Vector2(_mousePosition.x, Screen.height - _mousePosition.y); }
        }

        [ExposedMember]
        public float customMouseMovementAveragingWeight = 0.5f;
        /// <summary>
        /// Holds the last raw delta, not the smoothed result.
        /// </summary>
        private Vector3 lastMouseMovement = Vector3.zero;

        /// <summary>
        /// Cursor position from the previous custom-mode update.
        /// </summary>
        private Vector3 lastPosition = Vector3.zero;

        [ExposedMember]
        public Vector2 mouseMovement { get { return _mouseMovement; } }
        [ExposedMember]
        public bool isMouseScrolling { get { return (zoomSpeed != 0); } }

        // Managing instance getter
        public static InputManager Get()
        {
            if (instance == null) { instance = new InputManager(); }
            return instance;
        }

        // Update properties
        public float flySpeedMultiplier {
            // Example: a flySpeedSetting of 1 gives 1 normally and 0.01 while left shift is held.
            get { return flySpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f); }
        }
        public float lookSpeedMultiplier {
            get { return lookSpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f); }
        }
        public float keyLookSpeedMultiplier {
            get { return keyLookSpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f); }
        }
        public float scrollSpeedMultiplier {
            get { return scrollSpeedSetting * (Input.GetKey("left shift") ? 0.01f : 1.0f); }
        }

        /// <summary>
        /// These return the internal arrays themselves. Any write by a caller is seen by other
        /// readers until the next Update overwrites it.
        /// </summary>
        public bool[] mouseButtonDown { get { return _mouseButtonDown; } }
        public bool[] mouseButtonHeld { get { return _mouseButtonHeld; } }
        public bool[] mouseButtonUp { get { return _mouseButtonUp; } }
        public Vector3[] positionAtLastMouseButtonDown { get { return _positionAtLastMouseButtonDown; } }
        [ExposedMember]
        public bool leftMouseDown { get { return _mouseButtonDown[0]; } }
        [ExposedMember]
        public bool leftMouseHeld { get { return _mouseButtonHeld[0]; } }
        [ExposedMember]
        public bool leftMouseUp { get { return _mouseButtonUp[0]; } }
        [ExposedMember]
        public bool rightMouseDown { get { return _mouseButtonDown[1]; } }
        [ExposedMember]
        public bool rightMouseHeld { get { return _mouseButtonHeld[1]; } }
        [ExposedMember]
        public bool rightMouseUp { get { return _mouseButtonUp[1]; } }

        [ExposedMember]
        public bool isMousePanning { get { return ( mouseMovement3.magnitude >= 0.1f ); } }
        
        // ** Main public update call **
        public void Update()
        {
            // UpdateMouseMovement runs before UpdateMouseButtons, so the button states it checks
            // are the ones from the previous Update.
            UpdateFlightKeys();
            UpdateMouseMovement();
            UpdateMouseScroll();
            UpdateMouseButtons();
        }

        private void UpdateFlightKeys()
        {
            forwardKey = false;
            backwardKey = false;
            leftStrafeKey = false;
            rightStrafeKey = false;
            upStrafeKey = false;
            downStrafeKey = false;
            rollCounterClockwiseKey = false;
            rollClockwiseKey = false;
            speedUpKey = false;
            speedDownKey = false;
            brakeKey = false;
            freeSpinKey = false;
            freeMotionKey = false;
            freeScrollKey = false;

            // While the console is visible or left alt is held, every flag stays false. The arrow
            // keys act the same as W, S, A and D.
            if( ! Console.Get().isVisible && ! Input.GetKey("left alt") ) {
                if( Input.GetKey("w") || Input.GetKey("up") ) {
                    forwardKey = true;
                }
                if( Input.GetKey("s") || Input.GetKey("down") ) {
                    backwardKey = true;
                }
                if( Input.GetKey("a") || Input.GetKey("left") ) {
                    leftStrafeKey = true;
                }
                if( Input.GetKey("d") || Input.GetKey("right") ) {
                    rightStrafeKey = true;
                }
                if( Input.GetKey("r") ) {
                    upStrafeKey = true;
                }
                if( Input.GetKey("f") ) {
                    downStrafeKey = true;
                }
                if( Input.GetKey("z") ) {
                    rollCounterClockwiseKey = true;
                }
                if( Input.GetKey("c") ) {
                    rollClockwiseKey = true;
                }
                if (Input.GetKey("t")) {
                    speedUpKey = true;
                }
                if (Input.GetKey("g")) {
                    speedDownKey = true;
                }
                if( Input.GetKey("space") ) {
                    brakeKey = true;
                }
                // Left ctrl sets freeSpinKey, freeMotionKey and freeScrollKey together.
                if (Input.GetKey("left ctrl")) {
                    freeSpinKey = true;
                }
                if (Input.GetKey("left ctrl")) {
                    freeMotionKey = true;
                }
                if (Input.GetKey("left ctrl")) {
                    freeScrollKey = true;
                }
            }
        }

        private void UpdateMouseMovement()
        {
            _mousePosition = Input.mousePosition;
            
            if (useCustomMouseMovement) {
                // Tracking requires the left button to be held, as recorded by the previous
                // Update, unless UCMMOOLMBD is false.
                if( !UCMMOOLMBD || _mouseButtonHeld[0] ) {
                    if (_mouseButtonDown[0]) {
                        // On a fresh press the reference moves to the current position, so the
                        // press update reports a zero delta and the threshold is armed again.
                        lastPosition = Input.mousePosition;
                        customMouseMovementUnderThreshold = true;
                    }

                    // Delta since the previous update, not since the press, because lastPosition
                    // is refreshed at the end of every custom-mode update.
                    Vector3 newMouseMovement = Input.mousePosition - lastPosition;
                    // Once the threshold has been passed, every delta counts, small ones included,
                    // until the next press arms it again.
                    if (newMouseMovement.magnitude >= 3f || !customMouseMovementUnderThreshold) {
                        customMouseMovementUnderThreshold = false;
                        _mouseMovement = newMouseMovement * (1f - customMouseMovementAveragingWeight)
                            + lastMouseMovement * customMouseMovementAveragingWeight;
                        this.lastMouseMovement = newMouseMovement;
                    }
                }
                else {
                    // Outside tracking the movement is zero, so releasing the button stops panning
                    // at once.
                    _mouseMovement = Vector3.zero;
                }
                lastPosition = Input.mousePosition;
            }
            else {
                // Only x and y are set from the axes; z keeps whatever value it had.
                _mouseMovement.x = Input.GetAxis("Mouse X");
                _mouseMovement.y = Input.GetAxis("Mouse Y");
            }
        }

        private void UpdateMouseScroll()
        {
            // A nonzero hotControl means a GUI control has captured the mouse, and wheel input is
            // ignored while it has.
            if (GUIUtility.hotControl == 0) {
                this.zoomSpeed = Input.GetAxis("Mouse ScrollWheel");
            }
            else {
                this.zoomSpeed = 0f;
            }
            this.zoomSpeed += this.forcedZoomSpeed;
            this.forcedZoomSpeed = 0;
        }

        private void UpdateMouseButtons()
        {
            for( int i = 0; i < 3; i++ ) {
                // Down and Up are true only in the update where the change happens. Held is true
                // in every update while the button is pressed.
                _mouseButtonDown[i] = Input.GetMouseButtonDown(i);
                _mouseButtonHeld[i] = Input.GetMouseButton(i);
                _mouseButtonUp[i] = Input.GetMouseButtonUp(i);
                if( _mouseButtonDown[i] ) {
                    // Uses the position stored earlier in this same Update by UpdateMouseMovement.
                    _positionAtLastMouseButtonDown[i] = _mousePosition;
                }
            }
        }

    } // class InputManager

} // namespace Explorer
