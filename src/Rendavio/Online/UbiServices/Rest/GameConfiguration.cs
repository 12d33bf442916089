/*
 * Holds an application identifier in a settable property, alongside an empty system configuration
 * type.
 */
using System;

namespace Rendavio.Online.UbiServices.Rest
{
    public sealed class GameConfiguration
    {
        public string ApplicationId
        {
            get;
            set;
        }
    }

    public sealed class SystemConfiguration
    {
    }
}
