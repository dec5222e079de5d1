/*
 * Names two cube variants, Full and Half.
 */
namespace RenbeTec.Components
{
    public enum CubeType
    {
        Full,
        Half
    }
}
