/*
 * A brightness slider that starts at the saved ColorAlpha and writes the slider value back and
 * saves only when accepted.
 */
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7.Screens
{
	public class ColorAlphaDialog : SliderMessageBox
	{
		public ColorAlphaDialog()
			: base("Brightness")
		{
			InitialValue = GameOptions.Instance.EffectSettings.ColorAlpha;
		}

		protected override void OnAccepted(PlayerIndexEventArgs e)
		{
			GameOptions.Instance.EffectSettings.ColorAlpha = Value;
			GameOptions.Save();
			base.OnAccepted(e);
		}
	}
}
