/*
 * Flat, public-field snapshot of one sprite for XML serialization. Sprite.Serialize fills it and
 * Sprite.Deserialize reads it back, with durations held as tick counts and texture pixels as
 * packed uint colour values.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RenbeTec.Sprites
{
	public class Sprite_Serializable
	{
		[XmlAttribute]
		public uint[] _textureColorData;
		public List<Rectangle> _frames;
		[XmlAttribute]
		public int _currentFrameIndex;
		[XmlAttribute]
		public int _animationDirection;

		[XmlAttribute]
		public long _frameCountTicks;
		[XmlAttribute]
		public long _frameDelayTicks;

		/// <summary>
		/// A LifeSpanTicks of zero restores a sprite that never ages out.
		/// </summary>
		[XmlAttribute]
		public long LifeSpanTicks;
		[XmlAttribute]
		public long LifeAgeTicks;

		public Rectangle _collisionRect;

		public Vector2 Position;
		public Vector2 PreviousPosition;
		public Vector2 Velocity;

		[XmlAttribute]
		public bool Alive;
		[XmlAttribute]
		public bool Collided;
		[XmlAttribute]
		public bool Collidable;
		[XmlAttribute]
		public int State;
		[XmlAttribute]
		public int SpriteType;
		public Microsoft.Xna.Framework.Color TintColor;
		public Microsoft.Xna.Framework.Point GridPosition;
	}
}
