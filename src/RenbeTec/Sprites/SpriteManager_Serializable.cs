/*
 * Holds a public list of Sprite_Serializable records that starts out empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace RenbeTec.Sprites
{
    public class SpriteManager_Serializable
    {
        /// <summary>
        /// Created at construction, so a new instance starts with an empty list rather than null.
        /// </summary>
        public List<Sprite_Serializable> _sprites = new List<Sprite_Serializable>();
    }
}
