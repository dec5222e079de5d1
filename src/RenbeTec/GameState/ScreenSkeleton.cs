using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace RenbeTec.GameState
{
    public abstract class GameScreen
    {
        public bool IsSticky { get; set; }
        public bool IsPopup { get; set; }
        public bool IsSerializable { get; set; }
        public TimeSpan TransitionOnTime { get; set; }
        public TimeSpan TransitionOffTime { get; set; }
        public float TransitionPosition { get; protected set; }
        public float TransitionAlpha { get { return 1f - TransitionPosition; } }
        public bool IsExiting { get; protected set; }
        public bool IsActive { get; protected set; }
        public bool IsInitialized { get; protected set; }
        public PlayerIndex? ControllingPlayer { get; set; }
        public GestureType EnabledGestures { get; set; }
        public ScreenManager ScreenManager { get; internal set; }
        public OrderableGameComponentCollection Components { get; } = new OrderableGameComponentCollection();
        public event EventHandler<SerializingEventArgs> Serializing;
        public event EventHandler<SerializingEventArgs> Deserializing;
        public event EventHandler Initialized;
        protected virtual void OnInitialized() { }
        public virtual void LoadContent() { }
        public virtual void UnloadContent() { }
        public virtual void HandleInput(InputState input) { }
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) { }
        public virtual void Draw(GameTime gameTime) { }
        public virtual void Serialize(Stream stream) { throw new NotImplementedException(); }
        public virtual void Deserialize(Stream stream) { throw new NotImplementedException(); }
        public void ExitScreen() { throw new NotImplementedException(); }
    }

    public abstract class MenuScreen : GameScreen
    {
        public MenuScreen(string menuTitle) { }
        protected IList<MenuEntry> MenuEntries { get; } = new List<MenuEntry>();
        public float MenuEntryPadding { get; set; }
        public float TitleTop { get; set; }
        public float ItemsTop { get; set; }
        protected MenuEntry CreateMenuEntry(string text) { throw new NotImplementedException(); }
        protected virtual void OnCancel(PlayerIndex playerIndex) { }
        protected void OnCancel(object sender, PlayerIndexEventArgs e) { }
    }

    public class MenuEntry
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public event EventHandler<PlayerIndexEventArgs> Selected;
    }

    public class ScreenManager : DrawableGameComponent
    {
        public ScreenManager(Game game) : base(game) { }
        public SpriteBatch SpriteBatch { get; }
        public SpriteFont Font { get; }
        public SpriteFont DebugFont { get; }
        public InputState InputState { get; }
        public Viewport DefaultViewport { get; }
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null) { throw new NotImplementedException(); }
        public T GetScreen<T>() where T : GameScreen { throw new NotImplementedException(); }
        public void FadeBackBufferToBlack(float alpha) { throw new NotImplementedException(); }
    }

    public class InputState
    {
        public KeyboardState[] CurrentKeyboardStates = new KeyboardState[4];
        public GamePadState[] CurrentGamePadStates = new GamePadState[4];
        public TouchCollection TouchState;
        public List<GestureSample> Gestures = new List<GestureSample>();
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) { throw new NotImplementedException(); }
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) { throw new NotImplementedException(); }
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) { throw new NotImplementedException(); }
        public bool IsPauseGame(PlayerIndex? controllingPlayer) { throw new NotImplementedException(); }
    }
}

namespace RenbeTec.GameStateScreens
{
    using RenbeTec.GameState;

    public class MessageBoxScreen : GameScreen
    {
        public MessageBoxScreen(string title, string message, MessageBoxButton buttons) { }
        public Vector2 Padding { get; set; }
        public string Message { get; set; }
        public string AcceptText { get; set; }
        public string RejectText { get; set; }
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;
        protected virtual void OnAccepted(PlayerIndexEventArgs e) { }
        protected virtual void OnCancelled(PlayerIndexEventArgs e) { }
    }
}

namespace RenbeTec.Controls
{
    using RenbeTec.GameState;

    public class Control
    {
        public Control() { }
        public Control(PlayerIndex? controllingPlayer) { }
        public Vector2 Position { get; set; }
        public bool Visible { get; set; }
        public void AddChild(Control child) { }
        public void Update(GameTime gameTime) { }
        public void HandleInput(InputState input) { }
        public void InvalidateAutoSize() { }
        public virtual void Draw(DrawContext context) { }
        public virtual Vector2 ComputeSize() { return Vector2.Zero; }
        public static void BatchDraw(Control control, GraphicsDevice device, SpriteBatch spriteBatch, Vector2 offset, GameTime gameTime, Texture2D blankTexture, Matrix transform) { }
    }

    public class ImageControl : Control
    {
        public ImageControl(Texture2D texture, Vector2 position) { }
        public Color Color { get; set; }
    }

    public class ScrollbarControl : Control
    {
        public ScrollbarControl(ScrollbarType type, Texture2D texture, Color color, Vector2 size, int length) { }
        public float Value { get; set; }
        public float Offset { get; set; }
    }
}

namespace RenbeTec.Debugging
{
    public class FpsComponent : DrawableGameComponent
    {
        public FpsComponent(Game game) : base(game) { }
        public Color Color { get; set; }
        public Color BackgroundColor { get; set; }
        public Vector2 Position { get; set; }
        public float FpsValue { get; }
    }
}
