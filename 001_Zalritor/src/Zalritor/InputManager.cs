/*
 * Merges the legacy Input class (mouse, named buttons and axes) with the generated InputBindings
 * actions (gamepad) into one set of queries for steering, throttle, aiming, jumping, turbo and
 * shooting. Awake subscribes callbacks that copy each gamepad action into private fields, and
 * Update decides each frame which device is active. Every Get method reads mouse or keyboard when
 * curDevice is Keyboard and otherwise returns the cached action fields. Changing curDevice toggles
 * the cursor and the on-screen reticle through CanvasGame.s.
 */
using Synua;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

namespace Zalritor
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Static instance reference: a newer InputManager destroys the older instance's component
        /// in Awake and takes its place.
        /// </summary>
        public static InputManager s;

        public enum Device { Keyboard, Gamepad };

        Device _curDevice;
        public Device curDevice {
            get { return _curDevice; }
            set {
                // Only a real change runs HandleCurDeviceChanged, so the cursor and reticle are
                // toggled once per switch, not every frame.
                if (_curDevice != value) {
                    _curDevice = value;
                    HandleCurDeviceChanged();
                }
            }
        }

        Vector2 centerScreen => new Vector2( Screen.width / 2f, Screen.height / 2f );
        public float aimSensitivity = 10f;
        public float keyboardSteerSensitivity = 1f;
        /// <summary>
        /// Compared in Update with a sum of squared stick magnitudes plus absolute throttle values;
        /// a stick at 0.3 on one axis gives 0.09, which stays below 0.1 and keeps the keyboard
        /// active.
        /// </summary>
        float gamepadActivityThresh = 0.1f;

        void Awake()
        {
            if( s != null ) Destroy( s );
            s = this;

            // Bindings are created here because OnEnable, which runs after Awake, enables the
            // Gameplay map and needs this object.
            input = new InputBindings();
            input.Gameplay.Move.performed += ctx => move = ctx.ReadValue<Vector2>();
            input.Gameplay.Move.canceled += ctx => move = new Vector2();
            input.Gameplay.Aim.performed += ctx => aim = ctx.ReadValue<Vector2>();
            input.Gameplay.Aim.canceled += ctx => aim = new Vector2();

            input.Gameplay.ThrottleForward.performed += ctx => throttleForward = ctx.ReadValue<float>();
            input.Gameplay.ThrottleForward.canceled += ctx => throttleForward = 0f;
            input.Gameplay.ThrottleReverse.performed += ctx => throttleReverse = ctx.ReadValue<float>();
            input.Gameplay.ThrottleReverse.canceled += ctx => throttleReverse = 0f;

            // Buttons set their flag on started and clear it on canceled, so each flag stays true
            // only while the button is held.
            input.Gameplay.Jump.started += ctx => jumpPressed = ctx.ReadValueAsButton();
            input.Gameplay.Jump.canceled += ctx => jumpPressed = false;
            input.Gameplay.Turbo.started += ctx => turboPressed = ctx.ReadValueAsButton();
            input.Gameplay.Turbo.canceled += ctx => turboPressed = false;
            input.Gameplay.Shoot.started += ctx => shootPressed = ctx.ReadValueAsButton();
            input.Gameplay.Shoot.canceled += ctx => shootPressed = false;
        }

        InputBindings input;
        Vector2 move;
        Vector2 aim;
        float throttleForward;
        float throttleReverse;
        bool jumpPressed;
        bool turboPressed;
        bool shootPressed;


        private void OnEnable() {
            InputUser.onChange += OnInputUserDeviceChange;
            input.Gameplay.Enable();
        }
        private void OnDisable() {
            InputUser.onChange -= OnInputUserDeviceChange;
            input.Gameplay.Disable();
        }

        void OnInputUserDeviceChange(InputUser user, InputUserChange change, InputDevice device) {
            print($"OnInputUserDeviceChange: {user} : {change} : {device}");
            if( change == InputUserChange.ControlSchemeChanged )
                print("InputDeviceChange: " + user.controlScheme.Value.name );
        }

        Vector2 screenAimPos = Vector2.zero;

        void HandleCurDeviceChanged() {
            print( "HandleCurDeviceChanged: curDevice = " + curDevice );
            // Keyboard mode shows the system cursor and hides the centered reticle; gamepad mode
            // does the opposite.
            Cursor.visible = curDevice == Device.Keyboard;
            CanvasGame.s.centeredReticle.SetActive( curDevice != Device.Keyboard );
        }

        public Vector2 GetAimPos() {
            if( s.curDevice == Device.Keyboard )
                return Input.mousePosition;
            else {
                // The offset from screen center builds up on every call, so how fast the reticle
                // moves depends on how often this method is called.
                screenAimPos += aim * aimSensitivity;
                // Clamping to half the screen keeps the result on screen: at 1920 wide the offset
                // stays within -960..960, so r.x stays within 0..1920.
                screenAimPos.x = Mathf.Clamp( screenAimPos.x, -centerScreen.x, centerScreen.x );
                screenAimPos.y = Mathf.Clamp( screenAimPos.y, -centerScreen.y, centerScreen.y );
                var r = centerScreen + screenAimPos;
                CanvasGame.s.centeredReticle.transform.position = r;
                return r;
            }
        }

        public bool GetShooting() {
            if( curDevice == Device.Keyboard ) {
                return Input.GetMouseButton( 0 );
            } else {
                return shootPressed;
            }
        }
        public bool GetTurbo() {
            if( curDevice == Device.Keyboard ) {
                return Input.GetButton( "Turbo" );
            } else {
                return turboPressed;
            }
        }

        public bool GetJump() {
            if( curDevice == Device.Keyboard ) {
                return Input.GetButton( "Jump" );
            } else {
                return jumpPressed;
            }
        }

        public float GetSteer() {
            float steer = 0f;
            if( curDevice == Device.Keyboard ) {
                steer = Input.GetAxis( "Horizontal" );
                // Sensitivity scales the axis, and the clamp keeps the result within -1..1.
                steer = Mathf.Clamp( steer * keyboardSteerSensitivity, -1f, 1f );
            } else {
                steer = move.x;
            }
            return steer;
        }
        public float GetThrottle()
        {
            float throttle = 0f;
            if( curDevice == Device.Keyboard ) {
                throttle = Input.GetAxisRaw( "Vertical" );
            } else {
                // Turbo forces full forward; otherwise triggers subtract, so forward 0.8 and
                // reverse 0.3 give 0.5.
                if( turboPressed ) throttle = 1f;
                else throttle = throttleForward - throttleReverse;
            }
            return throttle;
        }

        void Update()
        {
            // Mouse clicks and keyboard axes are checked first, so they win over gamepad activity
            // in the same frame.
            if( Input.GetMouseButtonDown( 0 ) || Input.GetMouseButtonDown( 1 )
             || Input.GetAxisRaw( "Vertical" ) != 0 || Input.GetAxisRaw( "Horizontal" ) != 0 ) {
                curDevice = Device.Keyboard;
            } else {
                // Jump, turbo and shoot buttons are not counted here; only sticks and triggers
                // switch to the gamepad.
                if( curDevice != Device.Gamepad 
                  && ( move.sqrMagnitude + aim.sqrMagnitude
                     + Mathf.Abs(throttleForward) + Mathf.Abs(throttleReverse) ) > gamepadActivityThresh )
                    curDevice = Device.Gamepad;
            }
        }
    }
}
