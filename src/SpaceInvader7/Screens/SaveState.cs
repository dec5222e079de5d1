/*
 * Plain data classes that hold a snapshot of a game in progress. Game_Serializable holds the
 * current player, game state, attract-page flags, messenger and text-label state, and sound flag.
 * PlayerGame_Serializable holds each player's sprite, enemy, player and UFO manager state.
 */
using Microsoft.Xna.Framework;
using RenbeTec.Sprites;
using SpaceInvader7.Components;
using RenbeTec.GameStateScreens;
using RenbeTec.Text;
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
	public class Game_Serializable
	{
		public float PurchasingTrialTime;

		public int _currentPlayerIndex;
		/// <summary>
		/// Sized to GameplayScreen.MAX_PLAYERS; each slot is null until a player's state is
		/// assigned.
		/// </summary>
		public PlayerGame_Serializable[] PlayerGames = new PlayerGame_Serializable[GameplayScreen.MAX_PLAYERS];
		public GameState _gameState;

		public bool AttractPage1Enabled;
		public bool AttractPage1Visible;
		public bool AttractPage2Enabled;
		public bool AttractPage2Visible;

		public WellDoneMessager_Serializable _wellDoneMessager;
		public WellDoneMessager_Serializable _wellDoneMessagerFinal;
		/// <summary>
		/// One score label per player slot, also sized to MAX_PLAYERS and null until filled.
		/// </summary>
		public AnimatedTextComponent_Serializable[] _playerScoreLabels = new AnimatedTextComponent_Serializable[GameplayScreen.MAX_PLAYERS];
		public AnimatedTextComponent_Serializable _gameOverTextComponent;
		public AnimatedTextComponent_Serializable _gameOver2TextComponent;
		public bool SoundManagerEnabled;
	}

	public class PlayerGame_Serializable
	{
		public SpriteManager_Serializable SpriteManager;
		public EnemyManager_Serializable Enemy;
		public PlayerManager_Serializable Player;
		public UfoManager_Serializable UfoManager;
	}
}
