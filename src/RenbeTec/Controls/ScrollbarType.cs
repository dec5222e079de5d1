/*
 * Lists scrollbar orientations, with Vertical as the only member.
 */
namespace RenbeTec.Controls
{
    public enum ScrollbarType
    {
        Vertical
    }
}
