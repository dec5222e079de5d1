using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace RenbeTec.Sprites
{
    public static class PixelHelper
    {
        public static void DrawTransformColor(Rectangle sourceRect, Color[] sourceData, Rectangle destRect, Color[] destData, Color sourceColor, Color destColor)
        {
            //Get the shared area of both images.
            Rectangle area = Rectangle.Intersect(sourceRect, destRect);

            //loop over the rows in the intersection
            for (int y = area.Top; y < area.Bottom; y++)
            {
                //loop over the intersection's columns
                for (int x = area.Left; x < area.Right; x++)
                {
                    //Formula to convert {x, y} position into an index into data array.
                    //Index = x - rect.X + (y - rect.Y) * (rect.Width)
                    int sourceIndex = (x - sourceRect.Left) + (y - sourceRect.Top) * (sourceRect.Width);
                    int destIndex = (x - destRect.Left) + (y - destRect.Top) * (destRect.Width);

                    //check for the source color
                    if (sourceData[sourceIndex] == sourceColor)
                    {
                        destData[destIndex] = destColor;
                    }
                }
            }
        }

        //pixel collision
        public static bool IntersectPixels(Rectangle rectangleA, Color[] dataA, Rectangle rectangleB, Color[] dataB, out Rectangle collision)
        //positional data assigned to collision rectangle
        {
            Rectangle.Intersect(ref rectangleA, ref rectangleB, out collision);
            for (int i = collision.Top; i < collision.Bottom; i++)
            {
                for (int j = collision.Left; j < collision.Right; j++)
                {
                    //Convert {j, i} position into index
                    Color colorA = dataA[(j - rectangleA.Left) + (i - rectangleA.Top) * rectangleA.Width];
                    Color colorB = dataB[(j - rectangleB.Left) + (i - rectangleB.Top) * rectangleB.Width];

                    //If both of the pixels are not completely transparent
                    if (colorA.A != 0 && colorB.A != 0)
                    {
                        //Then all done
                        collision.Width = collision.Height = 1;
                        collision.X = j;
                        collision.Y = i;

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
