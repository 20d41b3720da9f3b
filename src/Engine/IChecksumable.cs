/*
 * Lets a type append its state to an SDBMHash passed in by the caller, so a checksum can be built
 * without knowing the concrete type.
 */
namespace Engine
{
    public interface IChecksumable
    {
        void AppendToChecksum(OnlineServices.Utility.SDBMHash hash);
    }
}
