/*
 * Pairs a model bone index with the collision sphere that Car3D repositions each update.
 */
using Microsoft.Xna.Framework;

namespace RenbeTec.Physics.Vehicles
{
	public class CarWheel
	{
		public BoundingSphere Sphere;
		public int BoneIndex;

		public CarWheel(int boneIndex, Vector3 position, float radius)
		{
			Sphere = new BoundingSphere(position, radius);
			BoneIndex = boneIndex;
		}
	}
}
