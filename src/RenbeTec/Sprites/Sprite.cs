/*
 * Represents one animated, moving game object drawn from a horizontal strip of frames in a
 * texture. Update moves it by velocity times elapsed seconds, steps the frame index once the frame
 * timer passes the delay, and ages it until its lifespan runs out. Draw then renders the current
 * frame at the truncated position. Bounds doubles as the collision box and is kept in step with
 * Position on every read. Serialize and Deserialize copy this state to and from a
 * Sprite_Serializable.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenbeTec.Sprites
{
	public class Sprite : ISerializable
	{
		#region serialization (private)

		//helpers for timespan serialization
		private long _lifeSpanTicks
		{
			get { return this.LifeSpan.Ticks; }
			set { this.LifeSpan = new TimeSpan(value); }
		}
		private long _lifeAgeTicks
		{
			get { return this.LifeAge.Ticks; }
			set { this.LifeAge = new TimeSpan(value); }
		}

		#endregion serialization (private)

		private Texture2D _texture;
		public Texture2D Texture
		{
			get { return _texture; }
			set { _texture = value; }
		}

		//sprite properties.. to be broken into another class
		private int _currentFrameIndex;
		private int _animationDirection;
		private TimeSpan _frameCount;
		private TimeSpan _frameDelay;
		private Rectangle _collisionRect;
		private Color[] _textureColorData;

		#region flag bit value checkers

		/// <summary>
		/// True only when every bit of flag is set in State. With State 6 (binary 110), flag 2
		/// gives true and flag 3 gives false; flag 0 is always true.
		/// </summary>
		public bool HasStateFlag(int flag)
		{
			return (this.State & flag) == flag;
			
		}

		#endregion flag bit value checkers

		//helpers
		public Color[] TextureColorData
		{
			get
			{
				return _textureColorData;
			}
			// Setting also uploads the pixels to the texture, so Texture must already be assigned
			// and the array should hold one entry per texel, as GenerateColorData produces.
			set
			{
				_textureColorData = value;

				if (value != null)
				{
					_texture.SetData<Color>(value);
				}
			}
		}
		/// <summary>
		/// Width and Height come from the collision rectangle, which starts as the first frame's
		/// size.
		/// </summary>
		public int Width
		{
			get { return _collisionRect.Width; }
		}
		public int Height
		{
			get { return _collisionRect.Height; }
		}

		public Rectangle Bounds
		{
			// Reading Bounds writes the truncated Position into the cached rectangle, so the box
			// always follows the sprite; a position of 10.7 gives X 10.
			get
			{
				_collisionRect.X = (int)this.Position.X;
				_collisionRect.Y = (int)this.Position.Y;
				return _collisionRect;
			}
			// Setting Bounds resizes the collision box and also moves the sprite to the
			// rectangle's corner.
			set
			{
				_collisionRect = value;
				Position.X = value.X;
				Position.Y = value.Y;
			}
		}

		public Vector2 Center
		{
			get
			{
				// Half sizes use integer division, so a 33-pixel-wide sprite at X 0 has its centre
				// at 16.
				return new Vector2(Position.X + Bounds.Width / 2,
						Position.Y + Bounds.Height / 2);
			}
		}
		public Rectangle[] Frames
		{
			get
			{
				return _frames.ToArray<Rectangle>();
			}
		}
		public int CurrentFrameIndex
		{
			get { return _currentFrameIndex; }
			// Wraps the index modulo the frame count, so with 4 frames stepping on from 3 gives 0.
			// At least one frame must exist.
			set { _currentFrameIndex = value % _frames.Count; }
		}
		public Rectangle CurrentFrame
		{
			get { return _frames[_currentFrameIndex]; }
			set { _frames[_currentFrameIndex] = value; }
		}
		public bool Alive = true;
		public bool Collidable = true;

		//timed life
		public TimeSpan LifeSpan;
		public TimeSpan LifeAge;

		public bool Collided = false;

		public Color TintColor = Color.White;

		//optional used by the SpriteList - used to collide correctly in matrix manner
		public int State = 0;
		public int SpriteType = 0;
		public Point GridPosition;
		private List<Rectangle> _frames = new List<Rectangle>();

		public Vector2 Position;
		public Vector2 PreviousPosition;
		public Vector2 Velocity;

		/// <summary>
		/// SpriteManager.Deserialize uses this constructor and fills in the state afterwards; no
		/// texture or frames are set here.
		/// </summary>
		public Sprite()
		{
		}

		public Sprite(Texture2D texture, Rectangle frame)
			: this(texture, frame, 1, TimeSpan.Zero)
		{
		}
		/// <summary>
		/// Frames are cut side by side along one row. An initial frame of (0, 0, 32, 32) with
		/// totalFrames 3 gives rectangles at X 0, 32 and 64. The collision box starts as the
		/// initial frame, and animation runs forward.
		/// </summary>
		public Sprite(Texture2D texture, Rectangle initialFrame, int totalFrames, TimeSpan frameDelay)
		{
			_texture = texture;

			_animationDirection = 1;

			_frameDelay = frameDelay;
			_collisionRect = initialFrame;

			for (int i = 0; i < totalFrames; i++)
			{
				_frames.Add(new Rectangle(initialFrame.X + (i * initialFrame.Width),
										  initialFrame.Y,
										  initialFrame.Width,
										  initialFrame.Height));
			}
		}
		public void GenerateColorData()
		{
			_textureColorData = GenerateColorData(_texture);
		}

		/// <summary>
		/// Returns null for a null texture; otherwise returns one Color per texel, read back from
		/// the texture in row order.
		/// </summary>
		public static Color[] GenerateColorData(Texture2D texture)
		{
			if (texture == null)
			{
				return null;
			}
			else
			{
				Color[] colorData = new Color[texture.Width * texture.Height];
				texture.GetData<Color>(colorData);

				return colorData;
			}
		}
		public void Update(GameTime gameTime)
		{
			// Velocity is in pixels per second: at 120 with a 1/60 second frame, the sprite moves
			// 2 pixels.
			float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;

			//save this loc for wrapping around later if travelling out of bounds
			PreviousPosition = this.Position;

			//move in the desired direction
			Position.X += this.Velocity.X * timeDelta;
			Position.Y += this.Velocity.Y * timeDelta;

			//animate the sprite..
			//has to have more than one frame and not be negative one..
			//negative one is the musical rest analog
			if (_frames.Count > 1 && _frameDelay > TimeSpan.FromSeconds(-1))
			{
				// Frame time accumulates, and the index steps once the total exceeds the delay.
				// The timer then restarts at zero, so with a 100 ms delay at 60 frames per second
				// the frame changes on the seventh update, about 117 ms in.
				_frameCount += gameTime.ElapsedGameTime;
				if (_frameCount > _frameDelay)
				{
					_frameCount = TimeSpan.Zero;

					//animation beyond first frame
					CurrentFrameIndex += _animationDirection;
				}
			}

			//lifetime
			if (LifeSpan > TimeSpan.Zero)
			{
				LifeAge += gameTime.ElapsedGameTime;

				if (LifeAge > LifeSpan)
				{
					Alive = false;
					LifeAge = TimeSpan.Zero;
				}
			}
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			// Position is truncated to whole pixels before drawing, matching the collision box.
			spriteBatch.Draw(_texture,
				new Vector2((int)Position.X, 
					(int)Position.Y),
				_frames[this.CurrentFrameIndex],
				this.TintColor);

		}

		#region serialization

		private bool _serializationEnabled = true;

		private void OnSerialize(Sprite_Serializable sprite_Serializable)
		{
			//additional serialization processing
			sprite_Serializable.GridPosition = this.GridPosition;
		}
		private void OnDeserialize(Sprite_Serializable sprite_Serializable)
		{
			//additional descrialization processing
			this.GridPosition = sprite_Serializable.GridPosition;
		}

		/// <summary>
		/// The frame list is shared with the snapshot by reference, not copied. The texture itself
		/// is not stored; only its colour data is, and only once that data has been generated or
		/// set.
		/// </summary>
		public virtual Sprite_Serializable Serialize()
		{
			Sprite_Serializable serializable = new Sprite_Serializable()
			{
				_animationDirection = this._animationDirection,
				_currentFrameIndex = this._currentFrameIndex,
				_collisionRect = this._collisionRect,
				_frameCountTicks = this._frameCount.Ticks,
				_frameDelayTicks = this._frameDelay.Ticks,
				_frames = this._frames,
				Alive = this.Alive,
				Collided = this.Collided,
				Collidable = this.Collidable,
				LifeAgeTicks = this.LifeAge.Ticks,
				LifeSpanTicks = this.LifeSpan.Ticks,
				Position = this.Position,
				PreviousPosition = this.PreviousPosition,
				SpriteType = this.SpriteType,
				State = this.State,
				TintColor = this.TintColor,
				Velocity = this.Velocity
			};

			// Each Color is stored as its PackedValue; when there is no colour data, the snapshot
			// field stays null.
			if (_textureColorData != null)
			{
				//uint[] is serializable and it is the packed Color.PackedValue
				serializable._textureColorData = new uint[_textureColorData.Length];
				for (int i = 0; i < _textureColorData.Length; i++)
				{
					serializable._textureColorData[i] = _textureColorData[i].PackedValue;
				}
			}

			this.OnSerialize(serializable);

			return serializable;
		}

		/// <summary>
		/// Restores every field the snapshot holds. Colour data goes straight into the field rather
		/// than through TextureColorData, so no texture is updated and Texture has to be assigned
		/// separately.
		/// </summary>
		public virtual void Deserialize(Sprite_Serializable serialized)
		{
			this._animationDirection = serialized._animationDirection;
			this._currentFrameIndex = serialized._currentFrameIndex;
			this._collisionRect = serialized._collisionRect;
			this._frameCount = new TimeSpan(serialized._frameCountTicks);
			this._frameDelay = new TimeSpan(serialized._frameDelayTicks);
			this._frames = serialized._frames;
			this.Alive = serialized.Alive;
			this.Collided = serialized.Collided;
			this.Collidable = serialized.Collidable;
			this.LifeAge = new TimeSpan(serialized.LifeAgeTicks);
			this.LifeSpan = new TimeSpan(serialized.LifeSpanTicks);
			this.Position = serialized.Position;
			this.PreviousPosition = serialized.PreviousPosition;
			this.SpriteType = serialized.SpriteType;
			this.State = serialized.State;
			this.TintColor = serialized.TintColor;
			this.Velocity = serialized.Velocity;

			if (serialized._textureColorData != null)
			{
				_textureColorData = new Color[serialized._textureColorData.Length];
				for (int i = 0; i < _textureColorData.Length; i++)
				{
					// Unpacks in the byte order PackedValue uses: alpha in the top byte, then blue
					// and green, with red in the lowest byte. This lets a round trip give back the
					// same colours.
					_textureColorData[i] = new Color()
					{
						A = (byte)(serialized._textureColorData[i] >> 24),
						B = (byte)(serialized._textureColorData[i] >> 16),
						G = (byte)(serialized._textureColorData[i] >> 8),
						R = (byte)(serialized._textureColorData[i] >> 0)
					};
				}
			}

			this.OnDeserialize(serialized);
		}

		#region explicit interface implimentations

		object ISerializable.Serialize()
		{
			return this.Serialize();
		}

		void ISerializable.Deserialize(object serialized)
		{
			// A null or differently typed argument fails this test and throws.
			if (!(serialized is Sprite_Serializable))
			{
				throw new InvalidCastException("serialized is not Sprite_Serializable");
			}

			this.Deserialize((serialized as Sprite_Serializable));
		}
		#endregion explicit interface implimentations

		bool ISerializable.SerializationEnabled
		{
			get
			{
				return _serializationEnabled;
			}
			set
			{
				_serializationEnabled = value;
			}
		}
		#endregion serialization
	}
}
