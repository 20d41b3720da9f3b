/*
 * Sends a points-award request to the GameProgression service and passes the parsed
 * AddPointsResult to the caller's delegate. ServiceCaller queues the POST with a 15-second
 * timeout. A transport or HTTP failure passes its error text straight through. A reply that cannot
 * be deserialized comes back null and is reported as "Bad Response".
 */
using OnlineServices.Contracts;

namespace OnlineServices
{
    public static class GameProgression
    {
        public delegate void OnGetPointsResult(bool success, string error, OnlineServices.Contracts.AddPointsResult details);

        public static void AddPoints(AddPointsParams addPointsParameters, OnGetPointsResult onReceiveDelegate)
        {
            var request = addPointsParameters;

            ServiceCaller.CallServiceMethod(ServiceType.GameProgression, "AddPoints", request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.AddPointsResult details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.AddPointsResult>(response);

                    if (details != null)
                    {
                        onReceiveDelegate(true, null, details);
                    }
                    else
                    {
                        onReceiveDelegate(false, "Bad Response", null);
                    }
                }
                else
                {
                    // Here response holds the error text, such as QueueFull, Timeout or a reason
                    // taken from the server's error body.
                    onReceiveDelegate(false, response, null);
                }

            }, 15);
        }

    }

}
