/*
 * Receives callbacks when a sprite updates, collides with another, dies or draws.
 */
namespace RenbeTec.Sprites
{
    public interface ISpriteClient
    {
        void SpriteUpdate(Sprite sprite);
        void SpriteCollision(Sprite spriteA, Sprite spriteB);
        void SpriteDying(Sprite sprite);
        void SpriteDrawing(Sprite sprite);
    }
}
