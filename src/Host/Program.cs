/*
 * Starts the card server from App.config and keeps it open until Ctrl+C is pressed. Logging is
 * configured first so that the later steps can log.
 */
using System;
using System.Threading;
using log4net;
using log4net.Config;

namespace Brarovo.Card.Presentation.Host
{
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        public static void Main()
        {
            XmlConfigurator.Configure();
            ServerSettings settings = ServerSettings.FromConfig();
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling keeps the process alive, so WaitOne returns and the using block
                // disposes the server.
                e.Cancel = true;
                stopped.Set();
            };
            using (var server = new CardServer(settings))
            {
                server.Open();
                Log.InfoFormat("Card server ({0}) listens at {1}", settings.ServerType, settings.BaseAddress);
                Console.WriteLine("Card server ({0}) listens at {1}", settings.ServerType, settings.BaseAddress);
                stopped.WaitOne();
            }
        }
    }
}
