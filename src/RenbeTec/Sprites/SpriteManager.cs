/*
 * Owns a list of sprites and runs them each frame as a drawable game component. Update first
 * purges dead sprites every PurgeDelaySeconds, then updates the living ones, then flags colliding
 * pairs. Along the way it tells the ISpriteClient about updates, collisions and deaths, and the
 * client may kill sprites mid-pass. Draw renders the living sprites in one batch. Serialize keeps
 * only living sprites, and Deserialize replaces the whole list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

//XML
using System.Xml.Serialization;

namespace RenbeTec.Sprites
{
	public class SpriteManager : DrawableGameComponent, ISerializable
	{
		#region serialization

		private bool _serializationEnabled = true;

		private List<Sprite> _sprites = new List<Sprite>();
		public List<Sprite> Sprites { get { return _sprites; } }

		public SpriteManager_Serializable Serialize()
		{
			SpriteManager_Serializable serializable = new SpriteManager_Serializable();

			//first attempt at serialization of the related sprites
			foreach (Sprite sprite in _sprites)
			{
				if (sprite.Alive)
				{
					serializable._sprites.Add(sprite.Serialize());
				}
			}

			return serializable;
		}

		public void Deserialize(SpriteManager_Serializable serialized)
		{
			//dump first
			_sprites.Clear();

			// Each sprite is rebuilt with the parameterless constructor, so it has no texture
			// until one is assigned.
			foreach (Sprite_Serializable serializedSprite in serialized._sprites)
			{
				Sprite sprite = new Sprite();
				sprite.Deserialize(serializedSprite);

				_sprites.Add(sprite);
			}
		}

		#region explicit interface implimentations

		object ISerializable.Serialize()
		{
			return this.Serialize();
		}

		void ISerializable.Deserialize(object serialized)
		{
			if (!(serialized is SpriteManager_Serializable))
			{
				throw new InvalidCastException("serialized is not SpriteManager_Serializable");
			}

			Deserialize(serialized as SpriteManager_Serializable);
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

		//draw helper
		private SpriteBatch _spriteBatch;

		//purge
		private float _timeSinceLastPurge;
		public float PurgeDelaySeconds = 3;


		//collisions
		public bool CollisionsEnabled = true;

		//client
		private ISpriteClient _client;

		/// <summary>
		/// The client receives every callback unconditionally, so it must not be null.
		/// </summary>
		public SpriteManager(Game game, ISpriteClient client)
			: base(game)
		{
			_client = client;
		}

		/// <summary>
		/// The SpriteBatch is created here from the graphics device, so Draw relies on Initialize
		/// having run.
		/// </summary>
		public override void Initialize()
		{
			//setup sprite drawing
			_spriteBatch = new SpriteBatch(base.Game.GraphicsDevice);

			base.Initialize();
		}

		//add a single sprite
		public void AddSingleSprite(Sprite sprite)
		{
			//allow only one copy of a sprite
			if (!_sprites.Contains(sprite))
			{
				_sprites.Add(sprite);
			}
		}

		public override void Update(GameTime gameTime)
		{
			float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;

			//purge dead sprites every PurgeDelaySeconds
			_timeSinceLastPurge += timeDelta;

			// With the default 3 seconds and 1/60 second frames, the purge runs roughly every 181
			// updates. Until then dead sprites stay in the list, and every pass skips them.
			if (_timeSinceLastPurge > PurgeDelaySeconds)
			{
				//reset purge timer
				_timeSinceLastPurge = 0;

				PurgeSprites();
			}

			//update sprites
			for (int i = 0; i < _sprites.Count; i++)
			{
				Sprite sprite = _sprites[i];
				if (sprite.Alive)
				{
					sprite.Update(gameTime);
					_client.SpriteUpdate(sprite);

					if (!sprite.Alive)
					{
						//let the client know about a dying sprite
						_client.SpriteDying(sprite);
					}
				}
			}


			//check for collisions between sprites
			if (CollisionsEnabled)
			{
				//clear existing collision flagging.. only 1 pass necessary
				foreach (Sprite sprite in _sprites)
				{
					sprite.Collided = false;
				}
				//second pass with remaining sprites
				for (int i = 0; i < _sprites.Count; i++)
				{
					Sprite spriteA = _sprites[i];

					//don't check for collisions between dead sprites or non collidable ones
					if (spriteA.Alive && (spriteA.Collidable))
					{
						// Starting j at i + 1 tests each pair once: n sprites take up to n(n-1)/2
						// tests, which is 45 for 10 sprites.
						for (int j = i + 1; j < _sprites.Count; j++)
						{
							Sprite spriteB = _sprites[j];

							if (spriteB.Alive && (spriteB.Collidable))
							{
								if (spriteA.Bounds.Intersects(spriteB.Bounds))
								{
									//flag both sprites as collided
									spriteA.Collided = spriteB.Collided = true;

									//let the client know
									_client.SpriteCollision(spriteA, spriteB);

									//check for deleted sprites
									if (!spriteA.Alive)
									{
										//let the client know
										_client.SpriteDying(spriteA);
									}
									if (!spriteB.Alive)
									{
										//let the client know
										_client.SpriteDying(spriteB);
									}

									// Only the death of spriteA ends the inner loop. A spriteB
									// killed by the client is skipped later by the Alive checks.
									if (!spriteA.Alive)
									{
										//a dying sprite can only collide with one other sprite before it's essentially removed
										break;
									}
								}
							}
						}
					}
				}
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			// Deferred sorting draws sprites in list order, so later sprites appear on top, and
			// point sampling keeps pixels unsmoothed when scaled.
			_spriteBatch.Begin(SpriteSortMode.Deferred,
					BlendState.AlphaBlend,
					SamplerState.PointClamp,
					DepthStencilState.None,
					RasterizerState.CullCounterClockwise,
					null);

			foreach (Sprite sprite in _sprites)
			{
				if (sprite.Alive)
				{
					// The client sees each sprite just before it is drawn, so changes it makes
					// show in this frame.
					_client.SpriteDrawing(sprite);

					sprite.Draw(_spriteBatch);
				}
			}

			_spriteBatch.End();

			base.Draw(gameTime);
		}

		private void PurgeSprites()
		{
			// Walking backwards means RemoveAt only shifts items already visited, so no dead
			// sprite is skipped.
			for (int i = _sprites.Count - 1; i >= 0; i--)
			{
				if (!_sprites[i].Alive)
				{
					_sprites.RemoveAt(i);
				}
			}
		}
	}
}
