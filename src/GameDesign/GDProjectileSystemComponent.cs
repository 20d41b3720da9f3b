namespace GameDesign
{
    public abstract class GDProjectileSystemComponent : GDComponent
    {
    }
}
