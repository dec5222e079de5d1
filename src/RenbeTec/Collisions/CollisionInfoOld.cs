/*
 * Keeps a Triangle with zero to two contact points, adding each non-null point in argument order,
 * point1 first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RenbeTec.Collisions
{
	public class CollisionInfoOld
	{
		public Triangle Triangle;
		public List<Vector3> PointList = new List<Vector3>();

		public CollisionInfoOld(Triangle triangle, Vector3? point1, Vector3? point2)
		{
			Triangle = triangle;
			if (point1 != null)
				PointList.Add(point1.Value);
			if (point2 != null)
				PointList.Add(point2.Value);
		}
	}
}
