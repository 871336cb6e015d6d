using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AddinExpress.MSO;
using CalleZo.Common;
using CalleZo.Common.Utilities;
using CalleZo.ConfigurationManagement;
using CalleZo.Cryptography;
using CalleZo.IxteTro.Interval;
using CalleZo.IxteTro.Registration;
using CalleZo.WebProxyProcessing;
using Xunit;

namespace PelneRix.Tests
{
    public class CheckInTests
    {
        /// <summary>
        /// Read through the singleton each time, so it reflects the latest Configure or Load.
        /// </summary>
        private static XmlSettingsFileBase UserSettings => ConfigurationManager.Instance.UserSettings;

        [Fact]
        public void RegistrationSendsItsQueryAndStoresTheRegistration()
        {
            using (var server = new CheckInServer())
            {
                // The URL already has a query, so the check-in parameters follow with & instead of
                // ?.
                TestEnvironment.Configure(settings: new { CheckInURL = server.Url + "checkin?org=7" });
                // A fresh environment has no stored registration, so one is due.
                Assert.True(new RegistrationCheckIn().NeedsRegistrationCheckIn());

                Register();

                ConfigurationManager.Instance.Load(TestEnvironment.Armor);
                string serial = UserSettings.GetSetting(Settings.Serial);
                Assert.True(Guid.TryParse(serial, out _));
                // Version 5.0.4 is sent as v=5.0 and b=4. After it come the token, the new serial
                // and the armor, in that order.
                Assert.Equal("/checkin?org=7&c1=0&c2=0&v=5.0&b=4&t=local-test-token&s=" + serial + "&a=" + TestEnvironment.Armor,
                    server.Requests.Single().PathAndQuery);
                Assert.Equal(TestEnvironment.Armor, UserSettings.GetSetting(Settings.Armor));
                Assert.Equal("5.0.4", UserSettings.GetSetting(Settings.RegVersion));
                Assert.NotEmpty(UserSettings.GetSetting(Settings.LastCheckInTime));
                // Once the values are stored, registration is no longer due.
                Assert.False(new RegistrationCheckIn().NeedsRegistrationCheckIn());
            }
        }

        // Starts from a stored registration and spoils one value; "enc:" values are stored
        // encrypted and hex encoded as the add-in stores them.
        [Theory]
        [InlineData(null, null, false)]
        [InlineData(Settings.Serial, "", true)]
        [InlineData(Settings.RegVersion, "5.0.3", true)]
        [InlineData(Settings.RegDate, "", true)]
        [InlineData(Settings.RegDate, "enc:0", true)]
        [InlineData(Settings.RegDate, "enc:yesterday", true)]
        [InlineData(Settings.Armor, "", true)]
        [InlineData(Settings.Armor, "0123abcd", true)]
        public void RegistrationIsDueUntilEveryStoredValueIsCurrent(string name, string value, bool due)
        {
            TestEnvironment.Configure();
            var registration = new RegistrationCheckIn();
            // Stores the check-in values first, then sets serial and armor directly, so every
            // value is current before one is spoiled.
            registration.UpdateCheckInUserSettings(false);
            UserSettings.UpdateSetting(Settings.Serial, Guid.NewGuid().ToString(), true);
            UserSettings.UpdateSetting(Settings.Armor, TestEnvironment.Armor, true);
            if (name != null)
            {
                // The enc: rows store well-formed ciphertext whose text is still not a usable
                // registration date.
                UserSettings.UpdateSetting(name, value.StartsWith("enc:") ? Encrypt(value.Substring(4)) : value, true);
            }

            // The row with null name spoils nothing and expects no registration to be due.
            Assert.Equal(due, registration.NeedsRegistrationCheckIn());
        }

        [Theory]
        [InlineData("error status")]
        [InlineData("no token")]
        [InlineData("proxy without server")]
        public void AFailedCheckInStoresNoRegistration(string fault)
        {
            using (var server = new CheckInServer())
            {
                // The server answers 500 in the error-status row and 200 otherwise.
                server.Status = fault == "error status" ? HttpStatusCode.InternalServerError : HttpStatusCode.OK;
                // A missing token, or a proxy type that needs a server when none is set, makes the
                // check-in fail.
                TestEnvironment.Configure(
                    settings: new { CheckInURL = server.Url, Token = fault == "no token" ? null : "local-test-token" },
                    userSettings: new { ProxyType = fault == "proxy without server" ? "ServerAndPortAndBypassOnLocal" : "None" });

                StatusResult result = new RegistrationCheckIn().DoCheckIn();

                Assert.Equal(StatusCode.Failure, result.StatusCode);
                // Only the error-status row reaches the server; the other two fail before they
                // send anything.
                Assert.Equal(fault == "error status" ? 1 : 0, server.Requests.Count);
                ConfigurationManager.Instance.Load(TestEnvironment.Armor);
                // Joining the three values checks that all of them stayed empty, in one assertion.
                Assert.Equal("", UserSettings.GetSetting(Settings.RegDate) + UserSettings.GetSetting(Settings.RegVersion) + UserSettings.GetSetting(Settings.LastCheckInTime));
                Assert.True(new RegistrationCheckIn().NeedsRegistrationCheckIn());
            }
        }

        [Fact]
        public void AReportIsFollowedByAnIntervalCheckIn()
        {
            using (var server = new CheckInServer())
            {
                // The interval is in hours, as the due-check rows below show.
                TestEnvironment.Configure(settings: new { CheckInURL = server.Url + "checkin", CheckInInterval = 24 });
                OutlookStandIn.Application outlook = TestEnvironment.NewOutlook();
                var module = new AddinModule(outlook, TestEnvironment.UserAddress);
                // A raw message addressed to the user is added and selected, so the Explorer
                // button has an item to report.
                outlook.Explorer.Select(TestEnvironment.AddMail(outlook, "From: a@example.org\r\nTo: " + TestEnvironment.UserAddress + "\r\nSubject: Hi\r\n\r\nHello\r\n"));

                // Under Mono the report itself stops at the WPF dialog (followed through the code);
                // the interval check-in follows the report whatever its outcome.
                ((ADXRibbonButton)module.FindRibbonControl(Hosted.ExplorerButton)).DoClick(outlook.Explorer);

                // Waits up to 30 seconds for the interval check-in to store its time.
                Assert.True(SpinWait.SpinUntil(() => UserSettings.GetSetting(Settings.LastCheckInTime) != "", 30000));
                // The URL had no query, so the parameters start with ?. Only the interval check-in
                // request is expected.
                Assert.StartsWith("/checkin?c1=0&c2=", server.Requests.Single().PathAndQuery);
                Assert.Contains("&t=local-test-token&", server.Requests.Single().Query);
                Assert.False(new IntervalCheckIn().NeedsIntervalCheckIn());
            }
        }

        /// <summary>
        /// An interval of -1 is never due, 0 is due even right after a check-in, and 24 is due with
        /// no last time or after 30 hours but not after one hour.
        /// </summary>
        [Theory]
        [InlineData(-1, null, false)]
        [InlineData(0, 0, true)]
        [InlineData(24, null, true)]
        [InlineData(24, -30, true)]
        [InlineData(24, -1, false)]
        public void AnIntervalCheckInIsDueByTheIntervalAndTheLastCheckIn(int interval, int? lastCheckInHoursAgo, bool due)
        {
            TestEnvironment.Configure(
                settings: new { CheckInInterval = interval },
                userSettings: new { LastCheckInTime = lastCheckInHoursAgo == null ? null : Encrypt(string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now.AddHours(lastCheckInHoursAgo.Value))) });

            Assert.Equal(due, new IntervalCheckIn().NeedsIntervalCheckIn());
        }

        [Fact]
        public void CheckInsGoThroughTheProxyFromTheUserSettings()
        {
            using (var proxy = new Proxy())
            using (var server = new CheckInServer())
            {
                // A host the proxy receives but never resolves, so no local bypass applies.
                TestEnvironment.Configure(
                    settings: new { CheckInURL = "http://checkin.invalid/checkin" },
                    userSettings: new { ProxyType = "ServerAndPortAndBypassOnLocal", ProxyServer = "127.0.0.1", ProxyPort = proxy.Port, BypassProxyOnLocal = 1 });
                Register();
                // The proxy records absolute URIs, so this shows the request went through it.
                Assert.StartsWith("http://checkin.invalid/checkin?c1=0&c2=0&v=5.0&b=4&t=local-test-token&s=", proxy.Requests.Single());
                Assert.Equal("5.0.4", UserSettings.GetSetting(Settings.RegVersion));

                // DefaultCredentialsOnly names no proxy, so the check-in goes straight to the server.
                TestEnvironment.Configure(settings: new { CheckInURL = server.Url }, userSettings: new { ProxyType = "DefaultCredentialsOnly" });
                Register();
                // The server received its one request, and the proxy's count stayed at one.
                Assert.Single(server.Requests);
                Assert.Single(proxy.Requests);
                Assert.Equal("5.0.4", UserSettings.GetSetting(Settings.RegVersion));
            }
        }

        [Theory]
        [InlineData("3", "0", @"CORP\alice", "http://127.0.0.1:3128/", false, "alice|CORP")]
        [InlineData("ServerAndPortAndBypassOnLocal", null, "alice", "http://127.0.0.1:3128/", false, "alice|")]
        [InlineData("ServerAndPortAndBypassOnLocal", "yes", "  ", "http://127.0.0.1:3128/", true, null)]
        [InlineData("DefaultCredentialsOnly", "1", "", null, false, null)]
        public void TheProxyAndItsCredentialsComeFromTheUserSettings(string type, string bypass, string user, string address, bool bypassOnLocal, string credential)
        {
            // The rows mix a numeric and a named proxy type. A domain-qualified user name splits
            // into user and domain, and a blank one gives default credentials.
            TestEnvironment.Configure(userSettings: new { ProxyType = type, ProxyServer = "127.0.0.1", ProxyPort = 3128, BypassProxyOnLocal = bypass, ProxyUsername = user });
            var reporterProxy = new ReporterWebProxy();

            // Determining the proxy succeeds in every row, including the row where no proxy
            // address is set.
            Assert.Equal(StatusCode.Normal, reporterProxy.DetermineWebProxy(new Uri("http://checkin.invalid/")).StatusCode);

            Assert.Equal(address, reporterProxy.Proxy.Address?.ToString());
            Assert.Equal(bypassOnLocal, reporterProxy.Proxy.BypassProxyOnLocal);
            if (credential == null)
            {
                // The same instance is expected, not just equal credentials.
                Assert.Same(CredentialCache.DefaultCredentials, reporterProxy.Proxy.Credentials);
            }
            else
            {
                var networkCredential = (NetworkCredential)reporterProxy.Proxy.Credentials;
                Assert.Equal(credential, networkCredential.UserName + "|" + networkCredential.Domain);
            }
        }

        /// <summary>
        /// The host loads the add-in (start-up stops at the expiry check), then the registration
        /// thread runs until it posts its update message.
        /// </summary>
        private static void Register()
        {
            OutlookStandIn.Application outlook = TestEnvironment.NewOutlook();
            var module = new AddinModule(outlook, TestEnvironment.UserAddress);
            module.ConnectToHost(outlook, 16);
            // Subscribing before RegisterAddInIfNeeded means a quick finish cannot be missed; the
            // wait lasts up to 30 seconds.
            using (var done = new ManualResetEventSlim())
            {
                module.OnSendMessage += (sender, e) => done.Set();
                module.RegisterAddInIfNeeded();
                Assert.True(done.Wait(30000));
            }
        }

        private static string Encrypt(string text)
        {
            // Produces a protected setting's stored form: the encrypted bytes as a hex string.
            return ByteArrayConvertors.ConvertByteArrayToHexString(TalvivioCryptography.EncryptTextToMemory(text));
        }

        /// <summary>
        /// A web proxy on 127.0.0.1 that records the request target (the absolute URI) and answers 200.
        /// </summary>
        private sealed class Proxy : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Port reads back after Start.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public List<string> Requests { get; } = new List<string>();

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public Proxy()
            {
                _listener.Start();
                // A background thread, so an accept still blocked after the test cannot keep the
                // process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                // Any exception ends serving, including the one AcceptTcpClient throws once
                // Dispose stops the listener.
                try
                {
                    while (true)
                    {
                        using (TcpClient client = _listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            // Keeps only the request line and skips the headers up to the blank
                            // line. Any request body is not read.
                            string requestLine = reader.ReadLine();
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            lock (Requests)
                            {
                                // The second field of the request line is the target. The list is
                                // locked because the test thread reads it.
                                Requests.Add(requestLine.Split(' ')[1]);
                            }
                            // An empty body with Connection: close lets the client finish the
                            // response without waiting for more.
                            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(response, 0, response.Length);
                        }
                    }
                }
                catch
                {
                    // Stopped.
                }
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }
    }
}
