using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using CalleZo.Common;
using CalleZo.ConfigurationManagement;
using Xunit;

// The add-in keeps its settings, logging and Outlook objects in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelneRix.Tests
{
    /// <summary>
    /// Points AppData at a temporary folder, writes the settings files the add-in reads and loads
    /// them through ConfigurationManager, and builds an Outlook stand-in mailbox.
    /// </summary>
    internal static class TestEnvironment
    {
        public const string UserAddress = "user@example.com";

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "pelnerix-tests-" + Guid.NewGuid().ToString("N"));

        private static readonly string ShippedSettings;
        private static readonly string ShippedLanguage;

        static TestEnvironment()
        {
            // The product's AppData folder, for settings, failure files and the trace log.
            ProductConstants.ProductAppDataFullDirectoryPath = Path.Combine(Root, "AppData");
            CalleZo.Common.Logging.LoggingUtil.ProductAppDataSubDirectoryPath = ProductConstants.ProductAppDataFullDirectoryPath;
            Directory.CreateDirectory(ProductConstants.ProductAppDataFullDirectoryPath);
            ShippedSettings = File.ReadAllText(Path.Combine(AddinFolder, "shipped", "Settings.xml"));
            ShippedLanguage = File.ReadAllText(Path.Combine(AddinFolder, "shipped", "Languages", "en-US.xml"));
        }

        public static string AddinFolder => Path.GetDirectoryName(typeof(AddinModule).Assembly.Location);

        public static string SettingsPath => Path.Combine(AddinFolder, "Settings.xml");

        public static string LanguagePath => Path.Combine(AddinFolder, "Languages", "en-US.xml");

        public static string AppData => ProductConstants.ProductAppDataFullDirectoryPath;

        public static string UserSettingsPath => Path.Combine(AppData, "UserSettings.xml");

        public static string Armor => AddinModule.GenerateArmor(UserAddress);

        /// <summary>
        /// Writes the shipped Settings.xml and language file with the given values changed (a null
        /// value removes the setting), a UserSettings.xml holding only userSettings, and loads them.
        /// </summary>
        public static void Configure(object settings = null, object userSettings = null, object language = null)
        {
            Write(SettingsPath, ShippedSettings, settings);
            Write(LanguagePath, ShippedLanguage, language);
            Write(UserSettingsPath, "<UserSettings />", userSettings);
            ConfigurationManager.Instance.Load(Armor);
        }

        private static void Write(string path, string baseXml, object values)
        {
            XDocument document = XDocument.Parse(baseXml);
            foreach (var property in (values ?? new object()).GetType().GetProperties())
            {
                XElement element = document.Root;
                foreach (string name in property.Name.Split('_'))
                {
                    element = element.Element(name) ?? Add(element, name);
                }
                object value = property.GetValue(values);
                if (value == null)
                {
                    element.Remove();
                }
                else
                {
                    element.Value = value.ToString();
                }
            }
            document.Save(path);
        }

        private static XElement Add(XElement parent, string name)
        {
            var element = new XElement(name);
            parent.Add(element);
            return element;
        }

        /// <summary>
        /// An Outlook stand-in with the test user, joined to Globals as the add-in joins it.
        /// </summary>
        public static OutlookStandIn.Application NewOutlook(int majorVersion = 16)
        {
            var outlook = new OutlookStandIn.Application("Test User", UserAddress, majorVersion);
            outlook.SentFilesFolder = Path.Combine(Root, "Sent-" + Guid.NewGuid().ToString("N"));
            Globals.OutlookApplication = outlook;
            Globals.OutlookDefaultUsersEmailAddress = UserAddress;
            Globals.OutlookMailItem = null;
            Globals.OutlookMeetingItem = null;
            return outlook;
        }

        /// <summary>
        /// A mail item read from mail file text into the given folder (the Inbox by default).
        /// </summary>
        public static OutlookStandIn.Item AddMail(OutlookStandIn.Application outlook, string mailText, OutlookStandIn.Folder folder = null)
        {
            OutlookStandIn.Item item = OutlookStandIn.MailFile.Parse(mailText);
            (folder ?? Folder(outlook, Inbox)).Add(item);
            return item;
        }

        // Outlook's OlDefaultFolders values; the enum itself is an embedded interop type that only
        // the add-in's own assembly can name.
        public const int DeletedItems = 3, Outbox = 4, SentItems = 5, Inbox = 6, Junk = 0x17;

        public static OutlookStandIn.Folder Folder(OutlookStandIn.Application outlook, int defaultFolder)
        {
            Type folderType = typeof(AddinModule).Assembly.GetType("Microsoft.Office.Interop.Outlook.OlDefaultFolders");
            return ((dynamic)outlook.Mailbox).DefaultFolder((dynamic)Enum.ToObject(folderType, defaultFolder));
        }
    }

    /// <summary>
    /// A check-in server on 127.0.0.1 that records the requests it gets.
    /// </summary>
    internal sealed class CheckInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public List<Uri> Requests { get; } = new List<Uri>();

        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

        public string Url { get; }

        public CheckInServer()
        {
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private void Serve()
        {
            try
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context = _listener.GetContext();
                    lock (Requests)
                    {
                        Requests.Add(context.Request.Url);
                    }
                    context.Response.StatusCode = (int)Status;
                    context.Response.Close();
                }
            }
            catch
            {
                // Stopped.
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
