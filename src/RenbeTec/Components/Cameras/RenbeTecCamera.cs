/*
 * Declares a camera contract as a game component that exposes view, projection, position, frustum
 * and audio listener, with visibility tests for spheres and boxes. It also declares a GameTime
 * delegate and enums for the stereo eye and the stereo layout.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Components.Cameras
{
    public delegate void GameTimeHandler(GameTime gameTime);

    public interface ICamera : IGameComponent
    {
        Matrix View { get; }
        Matrix Projection { get; }
        Vector3 Position { get; }
        BoundingFrustum Frustum { get; }
        bool BoundingVolumeIsInView(BoundingSphere sphere);
        bool BoundingVolumeIsInView(BoundingBox box);
        AudioListener AudioListener { get; }
    }

    public enum StereoViewMode
    {
        Left,
        Right,
    }

    public enum StereoType
    {
        None,
        SideBySide,
        CrossBySide,
        TopBottom,
        Anaglyph,
    }
}
