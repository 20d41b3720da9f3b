/*
 * Exposes a Name and a TypeName for the actor behind a modification.
 */
namespace GameDesign
{
    public interface IGDModificationActor
    {
        string Name { get; }
        string TypeName { get; }
    }
}
