/*
 * A serializable flat record of authentication fields. Every field is a string except
 * initializeUser, so expiration, server time and the legal opt-in flag stay as unparsed text.
 */
using System;

namespace Rendavio.Online.UbiServices.Rest
{
    [Serializable]
    public sealed class UbiServiceAuthentification
    {
        public string accountIssues;
        public string clientIp;
        public string environment;
        public string expiration;
        public string hasAcceptedLegalOptins;
        public bool initializeUser;
        public string nameOnPlatform;
        public string platformType;
        public string profileId;
        public string rememberMeTicket;
        public string serverTime;
        public string sessionId;
        public string spaceId;
        public string ticket;
        public string token;
        public string twoFactorAuthenticationTicket;
        public string userId;
        public string username;
    }
}
