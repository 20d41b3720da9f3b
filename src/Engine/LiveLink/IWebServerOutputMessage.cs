/*
 * Accepts text messages for the web server to output.
 */
namespace Engine.LiveLink
{
    public interface IWebServerOutputMessage
    {
        void AddWebServerMessage(string message);
    }
}
