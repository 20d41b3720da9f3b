namespace GameDesign
{
    public class GDRopeFX : GDFX
    {
    }
}
