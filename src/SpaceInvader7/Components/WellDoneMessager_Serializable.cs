/*
 * Saved snapshot of a message component: its animated text lines plus its Enabled and Visible
 * flags.
 */
namespace SpaceInvader7.Components
{
    using Microsoft.Xna.Framework;
    using RenbeTec;
    using RenbeTec.Components;
    using RenbeTec.Text;

    public class WellDoneMessager_Serializable
    {
        public AnimatedTextComponent_Serializable[] Lines;
        public bool Enabled;
        public bool Visible;
    }
}
