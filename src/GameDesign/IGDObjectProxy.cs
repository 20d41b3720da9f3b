/*
 * Stands in for another object, which it exposes through ProxiedObject.
 */
namespace GameDesign
{
    public interface IGDObjectProxy
    {
        GDObject ProxiedObject { get; }
    }
}
