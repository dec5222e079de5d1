/*
 * Names three bullet kinds plus Count, which equals 3, the number before it.
 */
namespace SpaceInvader7.Components
{
    public enum BulletTypes
    {
        Wriggly,
        Straight,
        Cross,
        Count
    }
}
