/*
 * Slider dialog for the TV burn colour: it starts from the stored colour's red channel and on
 * accept saves a grey with all three channels equal to the slider value.
 */
using Microsoft.Xna.Framework;
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
    public class TVBurnDialog : SliderMessageBox
    {
        public TVBurnDialog() : base("TV Burn")
        {
            InitialValue = GameOptions.Instance.EffectSettings.TVBurnColor.ToVector3().X;
        }

        protected override void OnAccepted(PlayerIndexEventArgs e)
        {
            GameOptions.Instance.EffectSettings.TVBurnColor = new Color(Value, Value, Value, 1f);
            GameOptions.Save();

            base.OnAccepted(e);
        }
    }
}
