/*
 * Records a skid trail as a ring of triangle-list vertices. While Skidding, Update appends one
 * quad as two triangles every IntervalSeconds and at the start of a skid, joining the previous
 * left/right edge to a new edge across CurrentTangent. Between appends, it drags the newest quad's
 * front edge to CurrentPosition.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Physics.Vehicles
{
	public class Skidmark
	{
		static int _bufferSize = 600;

		public static int BufferSize
		{
			get
			{
				return _bufferSize;
			}
			set
			{
				// Six vertices per quad keeps quads from straddling the wrap. Vertices is sized
				// from this value at construction, so later changes affect only new instances.
				if (value % 6 != 0)
				{
					// Otherwise we break our VertexPositionColor[] mod the width
					throw new ArgumentException("BufferSize must be a multiple of 6 in order to create Quads.");
				}

				_bufferSize = value;
			}
		}

		public readonly VertexPositionColor[] Vertices;
		public int CurrentIndex;
		private bool _wasSkidding;
		private float _currentElapsedSeconds;
		public float IntervalSeconds = 0.5f;

		public bool Skidding;
		public float Width = 1;

		public Vector3 CurrentTangent = Vector3.Up;

		public Vector3 CurrentPosition;

		public Skidmark()
		{
			Vertices = new VertexPositionColor[BufferSize];
		}

		public void Update(float dt)
		{
			_currentElapsedSeconds += dt;

			if (!Skidding)
			{
				_wasSkidding = false;
				return;
			}

			var halfWidth = Width * CurrentTangent / 2;
			var left = CurrentPosition;
			left -= halfWidth;
			var right = CurrentPosition;
			right += halfWidth;

			// Add skidmark now
			if (_currentElapsedSeconds >= IntervalSeconds || !_wasSkidding || CurrentIndex == 0)
			{
				VertexPositionColor lastLeft;
				VertexPositionColor lastRight;

				// A continuing skid starts from the last edge so that quads join; a fresh skid
				// starts with a zero-length quad.
				if (_wasSkidding && CurrentIndex > 0)
				{
					lastLeft  = Vertices[CurrentIndex - 2];
					lastRight = Vertices[CurrentIndex - 1];
				}
				else
				{
					lastLeft = new VertexPositionColor(left, Color.Red);
					lastRight = new VertexPositionColor(right, Color.Blue);
				}

				var vertLeft  = new VertexPositionColor(left,  Color.Red);
				var vertRight = new VertexPositionColor(right, Color.Blue);

				// Wraps before writing, so with 600 vertices the 101st quad overwrites the first.
				CurrentIndex %= Vertices.Length;
				
				// first triangle
				Vertices[CurrentIndex++] = lastLeft;
				Vertices[CurrentIndex++] = vertRight;
				Vertices[CurrentIndex++] = lastRight;

				// second triangle
				Vertices[CurrentIndex++] = lastLeft;
				Vertices[CurrentIndex++] = vertLeft;
				Vertices[CurrentIndex++] = vertRight;

				_currentElapsedSeconds = 0;
				_wasSkidding = true;
			}

			// Rewrites the three new-edge vertices, at offsets -2, -1 and -5 from CurrentIndex.
			if (_currentElapsedSeconds < IntervalSeconds)
			{
				// Stretch the previous rectangle to the new rectangle
				Vertices[CurrentIndex - 2].Position = left;
				Vertices[CurrentIndex - 1].Position = right;
				Vertices[CurrentIndex - 5].Position = right;
			}
		}
	}
}
