/*
 * A menu screen that lays its entries out top to bottom, centred horizontally in the virtual
 * resolution. Input moves a wrapping selection, and select or a tap raises the entry's Selected
 * event. The title and entries slide in and fade by TransitionPosition. Hit-testing for taps uses
 * the same position calculation as drawing, so a tap lines up with the text the user sees, apart
 * from the selected entry's pulse scaling. Subclasses add entries through CreateMenuEntry and may
 * override OnCancel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec.Rendering;

namespace RenbeTec.GameState
{
    /// <summary>
    /// A titled list of entries. Up and down move the selection, select raises the entry's Selected
    /// event, a tap on an entry selects it, and cancel exits the screen.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        private readonly List<MenuEntry> _menuEntries = new List<MenuEntry>();
        private readonly string _menuTitle;
        /// <summary>
        /// Index into _menuEntries; it starts at 0 even when the menu is empty.
        /// </summary>
        private int _selectedEntry;

        protected IList<MenuEntry> MenuEntries
        {
            get { return _menuEntries; }
        }

        public float TitleTop { get; set; } = 80;
        public float ItemsTop { get; set; } = 150;
        public float MenuEntryPadding { get; set; } = 10;

        public MenuScreen(string menuTitle)
        {
            _menuTitle = menuTitle;
            // Half-second slide and fade in both directions.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        protected MenuEntry CreateMenuEntry(string text)
        {
            MenuEntry entry = new MenuEntry(text);
            _menuEntries.Add(entry);
            return entry;
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Skipping navigation on an empty list keeps the modulo below from dividing by zero.
            if (_menuEntries.Count > 0)
            {
                if (input.IsMenuUp(ControllingPlayer))
                {
                    // Adding Count before subtracting keeps the value non-negative, so up from the
                    // first entry wraps to the last. With 3 entries, (0 + 3 - 1) % 3 = 2.
                    _selectedEntry = (_selectedEntry + _menuEntries.Count - 1) % _menuEntries.Count;
                }

                if (input.IsMenuDown(ControllingPlayer))
                {
                    _selectedEntry = (_selectedEntry + 1) % _menuEntries.Count;
                }
            }

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Guards the empty menu, where index 0 is out of range.
                if (_selectedEntry < _menuEntries.Count)
                {
                    _menuEntries[_selectedEntry].OnSelectEntry(playerIndex);
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }

            foreach (GestureSample gesture in input.Gestures)
            {
                if (gesture.GestureType != GestureType.Tap)
                {
                    continue;
                }

                for (int i = 0; i < _menuEntries.Count; i++)
                {
                    // Bounds are recomputed from the current transition offset, so a tap during
                    // the slide-in hits entries where they are drawn at that moment.
                    if (GetEntryBounds(i).Contains(gesture.Position))
                    {
                        _selectedEntry = i;
                        // Gestures carry no player, so the controlling player is used, or One when
                        // there is none.
                        _menuEntries[i].OnSelectEntry(ControllingPlayer ?? PlayerIndex.One);
                        // Returns after the first hit, so one frame's taps select at most one
                        // entry.
                        return;
                    }
                }
            }
        }

        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Matches the EventHandler&lt;PlayerIndexEventArgs&gt; signature so it can be attached
        /// directly to an entry's Selected event.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        private Vector2 GetEntryPosition(int index)
        {
            SpriteFont font = ScreenManager.Font;
            float width = font.MeasureString(_menuEntries[index].Text).X;
            // Rows are spaced by the font's line spacing plus padding. With LineSpacing 30,
            // padding 10 and index 2, y = 150 + 2 × 40 = 230.
            float y = ItemsTop + index * (font.LineSpacing + MenuEntryPadding);
            // Squaring makes the slide ease out as the screen arrives. At TransitionPosition 0.5
            // the entry sits 64 units left of centre, and at 0 it is centred.
            float offset = (float)Math.Pow(TransitionPosition, 2) * 256;
            return new Vector2((ResolutionManager.VirtualSize.X - width) / 2 - offset, y);
        }

        private Rectangle GetEntryBounds(int index)
        {
            Vector2 position = GetEntryPosition(index);
            Vector2 size = ScreenManager.Font.MeasureString(_menuEntries[index].Text);
            int halfPadding = (int)(MenuEntryPadding / 2);
            // The box reaches half the padding above and below the line, so the gaps between rows
            // also count as hits.
            return new Rectangle((int)position.X, (int)position.Y - halfPadding, (int)size.X, ScreenManager.Font.LineSpacing + halfPadding * 2);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            // The sine swings between -1 and 1, and adding 1 keeps the value in [0,2], giving a
            // selected-entry scale between 1 and 1.06.
            float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1;

            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, ResolutionManager.Scale);

            Vector2 titleSize = font.MeasureString(_menuTitle) * 1.25f;
            // The title is drawn at 1.25 times size and centred using its scaled width. It rises
            // from 100 units above TitleTop as the transition finishes.
            Vector2 titlePosition = new Vector2((ResolutionManager.VirtualSize.X - titleSize.X) / 2, TitleTop - (float)Math.Pow(TransitionPosition, 2) * 100);
            spriteBatch.DrawString(font, _menuTitle, titlePosition, new Color(192, 192, 192) * TransitionAlpha, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);

            for (int i = 0; i < _menuEntries.Count; i++)
            {
                MenuEntry entry = _menuEntries[i];
                // When the screen is not active, for example when covered by a popup, no entry
                // looks selected.
                bool isSelected = IsActive && i == _selectedEntry;
                Color color = isSelected && entry.Color == Color.White ? Color.Yellow : entry.Color;
                float scale = isSelected ? 1 + pulse * 0.03f : 1;
                // Adding origin to the position and also passing it as the origin leaves the text
                // where it is at scale 1, while the pulse scales it about the middle of its left
                // edge.
                Vector2 origin = new Vector2(0, font.LineSpacing / 2f);
                spriteBatch.DrawString(font, entry.Text, GetEntryPosition(i) + origin, color * TransitionAlpha, 0, origin, scale, SpriteEffects.None, 0);
            }

            spriteBatch.End();

            // Components are drawn after the menu's batch has ended.
            base.Draw(gameTime);
        }
    }
}
