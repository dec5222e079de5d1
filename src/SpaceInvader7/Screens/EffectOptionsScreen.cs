/*
 * Menu for the visual effect settings in GameOptions.Instance.EffectSettings. Each toggle or cycle
 * handler changes one setting, saves the options at once, and rewrites its own entry's label from
 * the stored value, so the labels follow saved state. TV Burn and Brightness open their own
 * dialogs. Reset asks for confirmation, then replaces the whole settings object and refreshes the
 * three labelled entries.
 */
using Microsoft.Xna.Framework;
using System;
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
	public class EffectOptionsScreen : GameMenuScreen
	{
		public EffectOptionsScreen()
			: base("Effect Options")
		{
			{
				var backMenuEntry = CreateMenuEntry("Back");
				backMenuEntry.Selected += OnCancel;
				var switchMenuEntry = CreateMenuEntry("Effects");
				switchMenuEntry.Selected += SwitchMenuItem_Selected;
				// Labels are set at construction so each entry shows the current value before it
				// is ever selected.
				SetSwitchMenuText(switchMenuEntry);
				var typeMenuEntry = CreateMenuEntry("Type");
				typeMenuEntry.Selected += TypeMenuItem_Selected;
				SetTypeMenuText(typeMenuEntry);
				var smoothingMenuEntry = CreateMenuEntry("Smoothing");
				smoothingMenuEntry.Selected += SmoothingEntry_Selected;
				SetSmoothingText(smoothingMenuEntry);
				var tvBurnMenuEntry = CreateMenuEntry("TV Burn >");
				tvBurnMenuEntry.Selected += (s, e) => { ScreenManager.AddScreen(new TVBurnDialog(), ControllingPlayer); };
				var brightnessMenuEntry = CreateMenuEntry("Brightness >");
				brightnessMenuEntry.Selected += (s, e) => { ScreenManager.AddScreen(new ColorAlphaDialog(), ControllingPlayer); };
				var resetMenuEntry = CreateMenuEntry("Reset");
				resetMenuEntry.Selected += (s, e) =>
				{
					var dialog = new PhoneMessageBox("Confirm", "Are you sure you want to\nreset effects to\ndefault values?", RenbeTec.GameStateScreens.MessageBoxButton.Accept | RenbeTec.GameStateScreens.MessageBoxButton.Reject);

					dialog.Accepted += (s1, e1) =>
					{
						// A fresh EffectSettings object brings back every default at once; the
						// lambda captured the entry variables so their labels can be refreshed
						// here. Brightness and TV Burn carry no value in their labels, so they
						// need no refresh.
						GameOptions.Instance.EffectSettings = new EffectSettings();
						GameOptions.Save();
						SetSwitchMenuText(switchMenuEntry);
						SetTypeMenuText(typeMenuEntry);
						SetSmoothingText(smoothingMenuEntry);
					};
					ScreenManager.AddScreen(dialog, ControllingPlayer);
				};
			}
		}

		private void SwitchMenuItem_Selected(object sender, PlayerIndexEventArgs e)
		{
			// The handler uses the sender as the entry to relabel, so the same method works for
			// whichever entry it is attached to.
			var menuEntry = sender as MenuEntry;

			GameOptions.Instance.EffectSettings.IsEffectsEnabled = !GameOptions.Instance.EffectSettings.IsEffectsEnabled;
			GameOptions.Save();

			SetSwitchMenuText(menuEntry);
		}

		private void SetSwitchMenuText(MenuEntry switchEntry)
		{
			switchEntry.Text = "Effects: " + (GameOptions.Instance.EffectSettings.IsEffectsEnabled ? "ON" : "OFF");
		}

		private void TypeMenuItem_Selected(object sender, PlayerIndexEventArgs e)
		{
			var menuEntry = sender as MenuEntry;

			var index = (int)GameOptions.Instance.EffectSettings.EffectType;
			// Cycles through the enum and wraps after the last value, e.g. with three types index
			// 2 becomes (2 + 1) % 3 = 0. This relies on the enum values running 0 to n-1 with no
			// gaps.
			index = (index + 1) % Enum.GetValues(typeof(EffectType)).Length;

			GameOptions.Instance.EffectSettings.EffectType = (EffectType)index;
			GameOptions.Save();

			SetTypeMenuText(menuEntry);
		}

		private void SetTypeMenuText(MenuEntry typeEntry)
		{
			// Shows the enum member's name as written in code.
			typeEntry.Text = "Type: " + GameOptions.Instance.EffectSettings.EffectType.ToString();
		}

		private void SmoothingEntry_Selected(object sender, PlayerIndexEventArgs e)
		{
			var menuEntry = sender as MenuEntry;

			GameOptions.Instance.EffectSettings.IsSmoothingEnabled = !GameOptions.Instance.EffectSettings.IsSmoothingEnabled;
			GameOptions.Save();

			SetSmoothingText(menuEntry);
		}

		private void SetSmoothingText(MenuEntry smoothingEntry)
		{
			smoothingEntry.Text = "Smoothing: " + (GameOptions.Instance.EffectSettings.IsSmoothingEnabled ? "ON" : "OFF");
		}
	}


}
