/*
 * Names the text animation modes Typing, Flash and Off.
 */
namespace RenbeTec.Text
{
    public enum AnimatedTextMode
    {
        Typing,
        Flash,
        Off
    }
}
