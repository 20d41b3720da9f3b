namespace GameDesign
{
    public class GDWorldFX : GDElement
    {
    }
}
