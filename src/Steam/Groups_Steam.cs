namespace Steam
{
    public class Groups_Steam
    {
    }
}
