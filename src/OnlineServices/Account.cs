using System;
using OnlineServices.Contracts;

namespace OnlineServices
{
    /// <summary>
    /// Signs the player in to the online services. The session token of the last login is what
    /// the other services' calls carry; it is null until a login succeeds and after one fails.
    /// </summary>
    public static class Account
    {
        public delegate void OnLoginResult(bool success, string error, OnlineServices.Contracts.LoginDetails details);

        public delegate void OnUpdateAccountTitleResult(bool success, string error);

        private static string s_sessionToken = null;
        private static string s_analyticsSessionId = null;

        public static string SessionToken
        {
            get { return s_sessionToken; }
        }

        /// <summary>
        /// Names this login's session in the analytics events; a new one for each login.
        /// </summary>
        public static string AnalyticsSessionId
        {
            get { return s_analyticsSessionId; }
        }

        public static void Login(AccountPlatformType platformType, string platformToken, string name, string title, int lastValidatedSeasonPrizeSeasonID, OnLoginResult onReceiveDelegate)
        {
            var request = new LoginParams()
            {
                ProtocolVersion = ServiceCaller.ProtocolVersion,
                NetworkVersion = ServiceCaller.NetworkVersion,
                PlatformType = platformType,
                PlatformToken = platformToken,
                Name = name,
                Title = title,
                LastValidatedSeasonPrizeSeasonID = lastValidatedSeasonPrizeSeasonID
            };

            // Cleared before the call, so a login that fails or gets a bad response leaves no
            // token from an earlier login.
            s_sessionToken = null;

            ServiceCaller.CallServiceMethod(ServiceType.Account, "Login", request, (bool success, string response) =>
            {
                if (success)
                {
                    OnlineServices.Contracts.LoginDetails details = ServiceCaller.ConvertResponse<OnlineServices.Contracts.LoginDetails>(response);

                    // A success whose response does not convert is reported as a failure with the
                    // error "Bad Response".
                    if (details != null)
                    {
                        s_sessionToken = details.SessionToken;
                        // A new analytics ID is made only on success; a failed login keeps the
                        // previous ID.
                        s_analyticsSessionId = Guid.NewGuid().ToString();
                        onReceiveDelegate(true, null, details);
                    }
                    else
                    {
                        onReceiveDelegate(false, "Bad Response", null);
                    }
                }
                else
                {
                    // On failure the response text is passed on as the error.
                    onReceiveDelegate(false, response, null);
                }

            }, 15);
        }

        /// <summary>
        /// Uses the token passed in, not SessionToken. The error is null on success and the
        /// response text on failure.
        /// </summary>
        public static void UpdateAccountTitle(string sessionToken, string title, OnUpdateAccountTitleResult onReceiveDelegate)
        {
            var request = new UpdateAccountTitleParams()
            {
                SessionToken = sessionToken,
                Title = title
            };

            ServiceCaller.CallServiceMethod(ServiceType.Account, "UpdateAccountTitle", request, (bool success, string response) =>
            {
                onReceiveDelegate(success, success ? null : response);

            }, 15);
        }
    }
}
