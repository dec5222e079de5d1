/*
 * Returns the angle in degrees between two unit vectors from the arccosine of their dot product,
 * clamped to [-1, 1] so rounding can't give NaN; (1,0,0) and (0,1,0) give 90.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Xml.Serialization;

namespace RenbeTec
{
    public static class VRMath
    {
        public static float AngleBetweenNormals(Vector3 normalA, Vector3 normalB)
        {            
            return MathHelper.ToDegrees((float)Math.Acos(MathHelper.Clamp(Vector3.Dot(normalA, normalB), -1, 1)));
        }
    }
}
