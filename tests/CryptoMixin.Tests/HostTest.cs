using System;
using System.Configuration;
using System.IO;
using System.Net;
using FrontHost;
using LormeDor.Front.CryptoMixin;
using PayServer;
using Resto.Front.Api;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CryptoMixin.Tests
{
    // Each test has a FrontHost and a data folder of its own; all of them talk to one PayServer.
    public abstract class HostTest : IDisposable
    {
        protected const string PayServerUrl = "http://127.0.0.1:5089/";
        /// <summary>
        /// A fresh folder for each test instance, so files one test writes are never seen by
        /// another.
        /// </summary>
        protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        protected readonly Host host;
        protected IFrontPlugin plugin;
        private readonly StringWriter written = new StringWriter();
        private readonly TextWriter output;

        static HostTest()
        {
            // Started once for the whole test run and never stopped, so every test shares its
            // state; test parallelization is turned off for the assembly.
            new Server(PayServerUrl);
            // Mono's settings provider reads the entry assembly's config, and a test domain has no entry assembly:
            // the tests' config is given to the plug-in's settings here.
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(CryptoMixinPlugin).Assembly
                .GetType("LormeDor.Front.CryptoMixin.Properties.Settings").GetProperty("Default").GetValue(null);
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/" + settings.GetType().FullName);
            foreach (SettingElement setting in section.Settings)
            {
                // The config holds each value as XML text; it is converted to the setting's
                // declared type, and a name the plug-in's settings lack would throw here.
                settings[setting.Name] = Convert.ChangeType(setting.Value.ValueXml.InnerText, settings.Properties[setting.Name].PropertyType);
            }
        }

        protected HostTest()
        {
            // The host may write from other threads, e.g. while a payment runs in a task. The
            // synchronized wrapper locks on itself, so locking it in Output keeps a read from
            // meeting a half-done write.
            output = TextWriter.Synchronized(written);
            host = new Host(output, dataFolder);
        }

        protected string Output
        {
            get
            {
                lock (output)
                {
                    return written.ToString();
                }
            }
        }

        // What the customer's wallet does with the text of a QR code.
        protected static string CustomerPays(string text)
        {
            using (WebClient client = new WebClient())
            {
                return client.UploadString(PayServerUrl + "pay", text);
            }
        }

        public void Dispose()
        {
            // The plug-in goes first because it works in the data folder. Null when the test
            // started none or has already disposed it.
            plugin?.Dispose();
            Directory.Delete(dataFolder, true);
        }
    }
}
