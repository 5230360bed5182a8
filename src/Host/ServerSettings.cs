/*
 * Reads every host setting in one call from appSettings and the "Card" connection string, with no
 * defaults.
 */
using System;
using System.Configuration;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Presentation.Host
{
    /// <summary>The host's configuration keys (App.config).</summary>
    public class ServerSettings
    {
        public string BaseAddress { get; set; }

        public string ConnectionString { get; set; }

        public ServerType ServerType { get; set; }

        public long ImportDataPartSize { get; set; }

        public static ServerSettings FromConfig()
        {
            var settings = ConfigurationManager.AppSettings;
            // If ServerType or ImportDataPartSize is missing or does not parse, Enum.Parse or
            // long.Parse throws. A missing Card connection string throws when ConnectionString is
            // read, and a missing BaseAddress stays null.
            return new ServerSettings
                   {
                       BaseAddress = settings["BaseAddress"],
                       ConnectionString = ConfigurationManager.ConnectionStrings["Card"].ConnectionString,
                       ServerType = (ServerType)Enum.Parse(typeof(ServerType), settings["ServerType"]),
                       ImportDataPartSize = long.Parse(settings["ImportDataPartSize"])
                   };
        }
    }
}
