/*
 * Converts state to and from an object, with a switch that enables serialization.
 */
namespace RenbeTec
{
    public interface ISerializable
    {
        object Serialize();
        void Deserialize(object serialized);

        bool SerializationEnabled { get; set; }
    }
}
