/*
 * Holds an entity's components as a list of untyped objects.
 */
using System.Collections.Generic;

namespace RenbeTec.GameState
{
    public class SerializationEntity
    {
        public List<object> Components = new List<object>();
    }
}
