using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AddinExpress.MSO;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.ConfigurationManagement;
using OutlookStandIn;
using Xunit;

namespace PelneRix.Tests
{
    // The module connected as the host connects it; Started runs the start-up steps before the
    // expiry check directly and then takes start-up as successful.
    internal static class Hosted
    {
        /// <summary>
        /// The tests send this message to make the module re-evaluate whether its command-bar
        /// buttons are enabled.
        /// </summary>
        public const int WM_UPDATE_CONTROLS = 0x400 + 0x461;

        /// <summary>
        /// Ribbon ids of Outlook window types; AssertAllHidden passes the Explorer one to
        /// LoadRibbon.
        /// </summary>
        public const string Explorer = "Microsoft.Outlook.Explorer", MailRead = "Microsoft.Outlook.Mail.Read", MeetingRead = "Microsoft.Outlook.MeetingRequest.Read";

        /// <summary>
        /// Ids of the report buttons on the Explorer ribbon, the inspector ribbons and the item
        /// context menu, looked up with FindRibbonControl.
        /// </summary>
        public const string ExplorerButton = "adxRibbonButton_513f5bcb7e4d49f7bc81b66ef6709be7",
            InspectorButton = "adxRibbonButton_5a90f7f74ffe4c28960603ec85dc6f29",
            ContextMenuButton = "adxRibbonButton_9256f6b4745e4fa3a604a3f6b1a83ceb";

        /// <summary>
        /// Tests delete this file before acting, so Trace reads only what the current test logged.
        /// </summary>
        public static string TracePath => Path.Combine(TestEnvironment.AppData, LoggingUtil.TRACE_FILE_NAME);

        /// <summary>
        /// Each step is asserted to succeed, so a badly configured environment fails here and not
        /// in a later assertion. The address messages go on to SetUpLogging.
        /// AddinInitializeSuccessful is private, so it is set through reflection.
        /// </summary>
        public static AddinModule Started(OutlookStandIn.Application outlook, int majorVersion)
        {
            AddinModule module = Connected(outlook, majorVersion);
            Assert.True(module.DetermineOutlookDefaultEmailAddress(out string messages));
            module.SetUpLogging(messages);
            Assert.True(module.SetUpConfigurationManagerInstance());
            Set(module, "AddinInitializeSuccessful", true);
            return module;
        }

        public static AddinModule Connected(OutlookStandIn.Application outlook, int majorVersion)
        {
            // Without the handler, ConnectToHost no longer runs the full start-up and its expiry
            // check, and the caller decides which steps run.
            var module = new AddinModule();
            module.AddinInitialize -= module.AddinModule_AddinInitialize;
            module.ConnectToHost(outlook, majorVersion);
            return module;
        }

        /// <summary>
        /// If no non-public instance property has this name, this returns null, and Set then throws
        /// NullReferenceException.
        /// </summary>
        public static PropertyInfo Private(string property) => typeof(AddinModule).GetProperty(property, BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Set(AddinModule module, string property, object value) => Private(property).SetValue(module, value);

        /// <summary>
        /// Chooses the toolbar button or the context-menu button by the start of its ControlTag.
        /// Single throws if the prefix matches no button or more than one.
        /// </summary>
        public static ADXCommandBarButton CommandBarButton(AddinModule module, bool contextMenu) =>
            module.ComponentsOf<ADXCommandBarButton>().Single(b => b.ControlTag.StartsWith(contextMenu ? "7d882d60" : "1fc8666e"));

        /// <summary>
        /// The Raise methods of this single events component stand in for Outlook's own application
        /// and Explorer events.
        /// </summary>
        public static ADXOutlookAppEvents Events(AddinModule module) => module.ComponentsOf<ADXOutlookAppEvents>().Single();

        public static object Get(AddinModule module, string id, ADXRibbonControlPropertyType property, object context) =>
            module.FindRibbonControl(id).GetProperty(property, context);

        /// <summary>
        /// Returns an empty string when nothing has created the trace file, so Contains checks fail
        /// instead of throwing.
        /// </summary>
        public static string Trace() => File.Exists(TracePath) ? File.ReadAllText(TracePath) : string.Empty;

        /// <summary>
        /// Hidden means four things: every ribbon group reports itself not visible, every command
        /// bar is limited to Access, the context menu is limited to PowerPoint presentations, and
        /// the Explorer ribbon XML has no contextMenu element.
        /// </summary>
        public static void AssertAllHidden(AddinModule module)
        {
            Assert.All(module.ComponentsOf<ADXRibbonGroup>(), g => Assert.False((bool)g.GetProperty(ADXRibbonControlPropertyType.Visible, null)));
            Assert.All(module.ComponentsOf<ADXCommandBar>(), b => Assert.Equal(ADXOfficeHostApp.ohaAccess, b.SupportedApps));
            Assert.Equal(ADXRibbons.msrPowerPointPresentation, module.ComponentsOf<ADXRibbonContextMenu>().Single().Ribbons);
            Assert.DoesNotContain("contextMenu", module.LoadRibbon(Explorer));
        }
    }

    public class AddinModuleTests
    {
        // Start-up.
        [Fact]
        public void StartingWithTheShippedSettingsRefusesWithoutAnExpDateAndHidesEverything()
        {
            // Loading with a wrong armor first means the armor assertion below can only pass if
            // start-up loads the configuration again with the armor of the detected address.
            TestEnvironment.Configure();
            ConfigurationManager.Instance.Load("stale");
            File.Delete(Hosted.TracePath);
            // Failure files of an earlier start go once logging and configuration are set up.
            string[] failures = { "Failure To Setup Logging.txt", "Failure to Load Configuration Values.txt" };
            Array.ForEach(failures, f => File.WriteAllText(Path.Combine(TestEnvironment.AppData, f), "old"));
            var outlook = TestEnvironment.NewOutlook(16);
            // Cleared so the assertion shows that start-up itself found the address.
            Globals.OutlookDefaultUsersEmailAddress = null;

            // The AddinInitialize handler stays attached here, so ConnectToHost runs the whole
            // start-up path.
            using (var module = new AddinModule())
            {
                module.ConnectToHost(outlook, 16);

                Assert.Equal(TestEnvironment.UserAddress, Globals.OutlookDefaultUsersEmailAddress);
                Assert.Equal(TestEnvironment.Armor, ConfigurationManager.Instance.OutlookDefaultEmailAddressArmor);
                Assert.All(failures, f => Assert.False(File.Exists(Path.Combine(TestEnvironment.AppData, f))));
                // The settings file written by Configure has no ExpDate, so start-up stops at the
                // expiry check.
                Assert.Contains("ExpDate is empty. Exiting1...", Hosted.Trace());
                Hosted.AssertAllHidden(module);
            }
        }

        /// <summary>
        /// Each row spoils one input: a setting value, the Outlook user's address, or the settings
        /// file itself. The last value is text expected either as a failure-file name or in the
        /// trace.
        /// </summary>
        [Theory]
        [InlineData("ReportingEmailAddress", "soc.example.com", "is not a valid SMTP address")]
        [InlineData("ExpDate", "not-a-date", "Exiting4")]
        [InlineData("ExpDate", "00112233445566778899AABBCCDDEEFF", "ExpDate is invalid")]
        [InlineData("Outlook", null, "Failure to Determine Default Users Email Address.txt")]
        [InlineData("Settings.xml", null, "Failure to Load Configuration Values.txt")]
        public void StartUpRefusesAndHidesEverythingWhenAStepFails(string setting, string value, string logged)
        {
            TestEnvironment.Configure();
            var settings = System.Xml.Linq.XDocument.Load(TestEnvironment.SettingsPath);
            // When the value is null, SetElementValue removes any element with that name; that is
            // the case for the Outlook and Settings.xml rows.
            settings.Root.SetElementValue(setting, value);
            settings.Save(TestEnvironment.SettingsPath);
            string failureFile = Path.Combine(TestEnvironment.AppData, logged);
            File.Delete(failureFile);
            File.Delete(Hosted.TracePath);
            // For the Settings.xml row this deletes the settings file itself. For every other row
            // it repeats the failure-file delete.
            File.Delete(setting == "Settings.xml" ? TestEnvironment.SettingsPath : failureFile);
            try
            {
                using (var module = new AddinModule())
                {
                    // The Outlook row gives a user whose address is not an SMTP address, so
                    // determining the default address fails.
                    module.ConnectToHost(setting == "Outlook" ? new Application("Test User", "nobody", 16) : TestEnvironment.NewOutlook(16), 16);

                    // Either place counts, because failing steps report to a failure file or to
                    // the trace.
                    Assert.True(File.Exists(failureFile) || Hosted.Trace().Contains(logged));
                    // Only the ExpDate rows may reach the expiry check. Every other failure must
                    // stop start-up before it.
                    Assert.True(setting == "ExpDate" || !Hosted.Trace().Contains("ExpDate"));
                    Hosted.AssertAllHidden(module);
                }
            }
            finally
            {
                // Rewrites a working configuration, including a deleted settings file, for the
                // tests that follow.
                TestEnvironment.Configure();
            }
        }

        [Theory]
        [InlineData(12)]
        [InlineData(16)]
        public void BehindTheExpiryCheckStartUpSetsUpImagesCommandBarsAndTheStartMessage(int majorVersion)
        {
            // These language strings appear only on the command-bar buttons of Outlook before
            // 2010, as the caption asserts below show.
            TestEnvironment.Configure(language: new { RibbonLabel = "Melden", RibbonScreentip = "Tip" });
            // An image file in the install folder's Resources replaces the built-in one.
            string resources = Path.Combine(Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName).FullName, "Resources");
            string report16 = Path.Combine(Directory.CreateDirectory(resources).FullName, "report16.png");
            using (var image = new Bitmap(16, 16))
            {
                // The red pixel at (1,1) tells this file apart from the built-in image.
                image.SetPixel(1, 1, Color.Red);
                image.Save(report16, System.Drawing.Imaging.ImageFormat.Png);
            }
            try
            {
                using (AddinModule module = Hosted.Started(TestEnvironment.NewOutlook(majorVersion), majorVersion))
                {
                    // Set to true first, so the assertion below shows that SetUpCommandBarControls
                    // turns UseForRibbon off on 2010 and later and leaves it on for older
                    // versions.
                    module.ComponentsOf<ADXCommandBar>().ToList().ForEach(b => b.UseForRibbon = true);

                    module.SetUpButtonImages();
                    module.SetUpCommandBarControls();
                    module.LogStartMessage();

                    Assert.Equal(Color.Red.ToArgb(), ButtonImages.Report16Image.GetPixel(1, 1).ToArgb());
                    // Transparent pixels turn Fuchsia in the command bars' image list.
                    dynamic imageList = module.ComponentsOf<object>().Single(c => c.GetType().Name == "ImageList");
                    Assert.Equal(1, (int)imageList.Images.Count);
                    Assert.Equal(Color.Fuchsia.ToArgb(), ((Bitmap)imageList.Images[0]).GetPixel(0, 0).ToArgb());
                    // The Explorer and inspector buttons get the 32-pixel image, and the
                    // context-menu button gets the 16-pixel one.
                    Assert.Equal(new[] { ButtonImages.Report32Image, ButtonImages.Report32Image, ButtonImages.Report16Image },
                        new[] { Hosted.ExplorerButton, Hosted.InspectorButton, Hosted.ContextMenuButton }.Select(id => ((ADXRibbonButton)module.FindRibbonControl(id)).Glyph));

                    // For example, 12 is below OUTLOOK_2010 and counts as legacy, while 16 does
                    // not.
                    bool legacy = majorVersion < (int)OutlookVersion.OUTLOOK_2010;
                    // On 2010 and later the command-bar buttons keep the default caption and have
                    // no tooltip, because the ribbon is used instead.
                    Assert.Equal(legacy ? "Melden" : "Report Phishing", Hosted.CommandBarButton(module, false).Caption);
                    Assert.Equal(legacy ? "Tip" : null, Hosted.CommandBarButton(module, false).TooltipText);
                    Assert.Equal(legacy ? "Melden" : "Report Phishing", Hosted.CommandBarButton(module, true).Caption);
                    Assert.All(module.ComponentsOf<ADXCommandBar>(), b => Assert.Equal(legacy, b.UseForRibbon));

                    // Flushes the cached log lines to the trace file before it is read.
                    LoggingUtil.WriteCachedDebugLogsToTraceFile(null);
                    Assert.Contains("* Talvivio Reporter started (5.0.4). ", Hosted.Trace());
                    // The major version is logged as a four-part version, so 12 appears as
                    // 12.0.0.0.
                    Assert.Contains("Outlook Version: " + majorVersion + ".0.0.0, ", Hosted.Trace());
                }
            }
            finally
            {
                // Removed so that later start-ups find no replacement image.
                File.Delete(report16);
            }
        }

        [Fact]
        public void TheRegistrationThreadChecksInAndThenHasTheControlsReevaluated()
        {
            using (var server = new CheckInServer())
            {
                // Points the check-in at the local server so the registration can complete.
                TestEnvironment.Configure(new { CheckInURL = server.Url + "checkin" });
                var outlook = TestEnvironment.NewOutlook(12);
                // One selected mail is the state that enables the Explorer button once the
                // controls are re-evaluated.
                outlook.Explorer.Select(new MailItem());
                using (AddinModule module = Hosted.Started(outlook, 12))
                {
                    // Starts registration on its own thread; the test then waits up to ten
                    // seconds.
                    module.RegisterAddInIfNeeded();

                    // Its WM_UPDATE_CONTROLS enables the Outlook 2007 button for the selected mail.
                    Assert.True(SpinWait.SpinUntil(() => Hosted.CommandBarButton(module, false).Enabled, 10000));
                    // Exactly one request reached the server, and it went to the configured
                    // check-in path.
                    Assert.StartsWith(server.Url + "checkin", server.Requests.Single().ToString());
                }
            }
        }

        // Command bars on Outlook 2007 and older.
        [Fact]
        public void OnOutlook2007TheCommandBarButtonsFollowTheSelection()
        {
            TestEnvironment.Configure();
            var outlook = TestEnvironment.NewOutlook(12);
            var mail = new MailItem();
            using (AddinModule module = Hosted.Started(outlook, 12))
            {
                ADXCommandBarButton bar = Hosted.CommandBarButton(module, false), menu = Hosted.CommandBarButton(module, true);
                ADXOutlookAppEvents events = Hosted.Events(module);

                // With one mail selected, activating the Explorer enables both buttons.
                outlook.Explorer.Select(mail);
                events.RaiseExplorerActivate(outlook.Explorer);
                Assert.True(bar.Enabled && menu.Enabled);

                // With two items selected, both buttons are disabled.
                outlook.Explorer.Select(mail, new MailItem());
                events.RaiseExplorerSelectionChange(outlook.Explorer);
                Assert.False(bar.Enabled || menu.Enabled);

                // A context menu over a single meeting item enables the context-menu button, even
                // though the Explorer still has two items selected.
                events.RaiseItemContextMenuDisplay(null, new Selection(new[] { new MeetingItem() }));
                Assert.True(menu.Enabled);

                // The update message reads the Explorer selection again and turns both buttons
                // back on for one mail.
                outlook.Explorer.Select(mail);
                module.SendMessage(Hosted.WM_UPDATE_CONTROLS);
                Assert.True(bar.Enabled && menu.Enabled);
            }
        }

        [Fact]
        public void CommandBarButtonsStayOffWhileRegisteringOrWhenNoSelectionIsRightClicked()
        {
            TestEnvironment.Configure();
            // Outlook 11 is below 2010, so the command bars are in use.
            var outlook = TestEnvironment.NewOutlook(11);
            outlook.Explorer.Select(new MailItem());
            using (AddinModule module = Hosted.Started(outlook, 11))
            {
                ADXCommandBarButton bar = Hosted.CommandBarButton(module, false), menu = Hosted.CommandBarButton(module, true);
                ADXOutlookAppEvents events = Hosted.Events(module);
                // Turns both buttons on, raises the event, and reports whether it turned them off
                // again. With contextMenuOnly, only the context-menu button is checked.
                bool Off(Action raise, bool contextMenuOnly = false)
                {
                    bar.Enabled = menu.Enabled = true;
                    raise();
                    return !menu.Enabled && (contextMenuOnly || !bar.Enabled);
                }

                // Any non-null thread in this property stands for a registration in progress. This
                // thread is never started.
                Hosted.Set(module, "RegisterAddinThread", new Thread(() => { }));
                Assert.True(Off(() => events.RaiseExplorerActivate(outlook.Explorer)));
                Assert.True(Off(() => events.RaiseExplorerSelectionChange(outlook.Explorer)));
                Assert.True(Off(() => module.SendMessage(Hosted.WM_UPDATE_CONTROLS)));
                Assert.True(Off(() => events.RaiseItemContextMenuDisplay(null, outlook.Explorer.Selection), true));
                // With registration cleared, passing a folder where a selection is expected still
                // leaves the context-menu button off.
                Hosted.Set(module, "RegisterAddinThread", null);
                Assert.True(Off(() => events.RaiseItemContextMenuDisplay(null, TestEnvironment.Folder(outlook, TestEnvironment.Inbox)), true));
            }
        }

        // Shutdown.
        [Fact]
        public void QuitOnSystemShutdownFinalizesAndWritesLanguageEventOrderAndCachedLogs()
        {
            // LogEventOrder turns on the event-order lines in the trace. LastCloseLanguage starts
            // as "old", so the saved update is visible.
            TestEnvironment.Configure(new { LogEventOrder = "on" }, new { LastCloseLanguage = "old" });
            File.Delete(Hosted.TracePath);
            // The handler stays attached here, so ConnectToHost runs the full start-up whose
            // initialize handler appears in the event order.
            using (var module = new AddinModule())
            {
                module.ConnectToHost(TestEnvironment.NewOutlook(16), 16);
                // With system-shutdown behavior, the quit event itself finalizes the module; the
                // next test shows that a normal quit leaves this to the host's disconnect.
                module.OutlookShutdownBehavior = OutlookShutdownBehavior.SystemShudown;
                Hosted.Events(module).RaiseQuit();
            }

            // Reloading from disk makes the assertions read what was saved, not the values held in
            // memory.
            ConfigurationManager.Instance.Load(TestEnvironment.Armor);
            Assert.Equal(CultureInfo.CurrentCulture.Name, ConfigurationManager.Instance.UserSettings.GetSetting("LastCloseLanguage"));
            string trace = Hosted.Trace();
            Assert.Contains("* Talvivio Reporter stopped.", trace);
            // The event-order lines are numbered, and the initialize handler comes first.
            Assert.Contains("1 - AddinModule_AddinInitialize" + Environment.NewLine, trace);
            Assert.Contains(" - AddinModule_AddinFinalize()" + Environment.NewLine, trace);
            Assert.Contains("OutlookAppEvents_Quit() invoked.", trace);
        }

        [Fact]
        public void OnANormalQuitTheHostFinalizingStopsRegistrationAndLogsNoEventOrderUnlessSet()
        {
            TestEnvironment.Configure();
            File.Delete(Hosted.TracePath);
            // A background thread that never ends by itself, so it stands for a long registration
            // without keeping the test process alive.
            var registration = new Thread(() => Thread.Sleep(Timeout.Infinite)) { IsBackground = true };
            registration.Start();
            using (AddinModule module = Hosted.Started(TestEnvironment.NewOutlook(16), 16))
            {
                Hosted.Set(module, "RegisterAddinThread", registration);

                // After a normal quit alone, the thread must still be running.
                Hosted.Events(module).RaiseQuit();
                Assert.False(registration.Join(100));

                // Disconnecting from the host ends the thread within five seconds and clears the
                // property.
                module.DisconnectFromHost();
                Assert.True(registration.Join(5000));
                Assert.Null(Hosted.Private("RegisterAddinThread").GetValue(module));
                LoggingUtil.WriteCachedDebugLogsToTraceFile(null);
                Assert.Contains("* Talvivio Reporter stopped.", Hosted.Trace());
                // Without LogEventOrder, no event-order lines are written.
                Assert.DoesNotContain("order of events", Hosted.Trace());
            }
        }
    }
}
