/*
 * Samples the keyboard, four game pads and either the touch panel or the mouse once per Update.
 * Previous and current states are kept so that queries can spot edges, meaning a button down now
 * but up last frame. The menu and pause queries combine these edge checks over several keys and
 * buttons; with no controlling player they search players One to Four in order. ScreenManager
 * calls Update once per frame before handing this object to the focused screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec.Rendering;

namespace RenbeTec.GameState
{
    /// <summary>
    /// Reads the keyboard, the game pads and the touch panel once a frame and answers the menu and
    /// game queries, each telling which player pressed. Where no touch panel is connected the left
    /// mouse button is the finger: held it is a touch location, a click is a Tap gesture. Positions are
    /// in the game's space that ResolutionManager.Scale maps onto the window.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        /// <summary>
        /// Indexed by PlayerIndex. ReadKeyboard takes no player, so all four slots hold the same
        /// keyboard state.
        /// </summary>
        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        /// <summary>
        /// Replaced on every Update. On the mouse path it holds at most one location, with id 1.
        /// </summary>
        public TouchCollection TouchState;
        public readonly List<GestureSample> Gestures = new List<GestureSample>();

        /// <summary>
        /// The mouse is read only when no touch panel is connected.
        /// </summary>
        private MouseState _currentMouseState;
        private MouseState _lastMouseState;

        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // The previous frame is saved before the new read; reversing these steps would
                // make current and last equal and no press would ever be seen as new.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = ReadKeyboard();
                CurrentGamePadStates[i] = ReadGamePad((PlayerIndex)i);
            }

            // Gestures are cleared every frame, so each gesture is reported in one frame only.
            Gestures.Clear();
            if (TouchPanel.GetCapabilities().IsConnected)
            {
                TouchState = TouchPanel.GetState();
                // Drains every queued gesture, whichever types TouchPanel.EnabledGestures allows.
                while (TouchPanel.IsGestureAvailable)
                {
                    Gestures.Add(TouchPanel.ReadGesture());
                }
                // With a touch panel connected the mouse is not read, and its last and current
                // states stay as they were.
                return;
            }

            _lastMouseState = _currentMouseState;
            _currentMouseState = ReadMouse();

            bool isDown = _currentMouseState.LeftButton == ButtonState.Pressed;
            bool wasDown = _lastMouseState.LeftButton == ButtonState.Pressed;
            // Maps window pixels back into the game's virtual space by inverting the same scale
            // matrix used for drawing.
            Vector2 position = Vector2.Transform(new Vector2(_currentMouseState.X, _currentMouseState.Y), Matrix.Invert(ResolutionManager.Scale));

            if (isDown)
            {
                // The first held frame reports Pressed and later held frames report Moved,
                // mirroring the states a real finger produces.
                TouchState = new TouchCollection(new[] { new TouchLocation(1, wasDown ? TouchLocationState.Moved : TouchLocationState.Pressed, position) });
            }
            else if (wasDown)
            {
                TouchState = new TouchCollection(new[] { new TouchLocation(1, TouchLocationState.Released, position) });
                // The tap fires on release and only if the focused screen enabled Tap, which
                // ScreenManager sets through TouchPanel.EnabledGestures.
                if ((TouchPanel.EnabledGestures & GestureType.Tap) != 0)
                {
                    Gestures.Add(new GestureSample(GestureType.Tap, TimeSpan.Zero, position, Vector2.Zero, Vector2.Zero, Vector2.Zero));
                }
            }
            else
            {
                // No button now and none last frame gives an empty collection.
                TouchState = new TouchCollection();
            }
        }

        /// <summary>
        /// Virtual so that a subclass can supply input from another source.
        /// </summary>
        protected virtual KeyboardState ReadKeyboard()
        {
            return Keyboard.GetState();
        }

        protected virtual GamePadState ReadGamePad(PlayerIndex playerIndex)
        {
            return GamePad.GetState(playerIndex);
        }

        protected virtual MouseState ReadMouse()
        {
            return Mouse.GetState();
        }

        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With a controlling player, only that player's slot is checked and playerIndex is
            // that player even when the result is false.
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;
                return CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key);
            }

            // Short-circuits at the first player found, so playerIndex names that player. Because
            // all keyboard slots match, a keyboard press always reports One. If nothing matched,
            // playerIndex is left at Four.
            return IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Four, out playerIndex);
        }

        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;
                // True only on the first frame the button is down.
                return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
            }

            return IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Four, out playerIndex);
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Earlier checks win. A press of Space reports the player found by the key check, and
            // later checks are skipped.
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Escape and Back are also the pause inputs, so one press can be read both as cancel
            // and as pause.
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }
    }
}
