/*
 * Checks how ConfigurationManager loads settings, user settings and language files, and how it
 * parses and validates their values. It also checks how AddinModule finds the default address,
 * derives its armor, and writes the failure files of start-up steps that fail. Tests that must see
 * what was written to disk reload the singleton with Load. Tests that break a file or the UI
 * culture restore them in finally, so later tests start from a working configuration.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CalleZo.Common;
using CalleZo.ConfigurationManagement;
using Xunit;

namespace PelneRix.Tests
{
    public class ConfigurationTests
    {
        private static ConfigurationManager Configuration => ConfigurationManager.Instance;

        [Fact]
        public void UpdatedAndIncrementedUserSettingsSurviveANewLoad()
        {
            // c1 starts at 4, so one saved increment reads back as 5 after the reload.
            TestEnvironment.Configure(userSettings: new { c1 = 4 });
            ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c1, true);
            ConfigurationManager.Instance.UserSettings.UpdateSetting("LastCloseLanguage", "de-DE", true);

            ConfigurationManager.Instance.Load(TestEnvironment.Armor);

            Assert.Equal(5, ConfigurationManager.Instance.UserSettings.GetSettingAsInt(Settings.c1, 0));
            Assert.Equal("de-DE", ConfigurationManager.Instance.UserSettings.GetSetting("LastCloseLanguage"));
            // The user settings file lies under the test root.
            Assert.StartsWith(TestEnvironment.Root, TestEnvironment.UserSettingsPath);
        }

        /// <summary>
        /// Each value is parsed both as a PostReportingAction and as a ProxyType. Numbers count as
        /// enum values and names ignore case; a name that fits only one enum leaves the other at
        /// None.
        /// </summary>
        [Theory]
        [InlineData("1", PostReportingAction.DeleteCurrentMailItem, ProxyType.DefaultCredentialsOnly)]
        [InlineData("PermanentlyDeleteMailItem", PostReportingAction.PermanentlyDeleteMailItem, ProxyType.None)]
        [InlineData("serverandportandbypassonlocal", PostReportingAction.None, ProxyType.ServerAndPortAndBypassOnLocal)]
        public void PostReportingActionAndProxyTypeAreReadByNameOrNumber(string value, PostReportingAction action, ProxyType proxyType)
        {
            TestEnvironment.Configure(settings: new { PostReportingAction = value }, userSettings: new { ProxyType = value });

            Assert.Equal(action, Configuration.Settings.PostReportingAction);
            Assert.Equal(proxyType, Configuration.UserSettings.ProxyType);
        }

        /// <summary>
        /// Valid needs an address with a dotted domain and a token that is not blank.
        /// </summary>
        [Theory]
        [InlineData("soc@example.com", "token", true)]
        [InlineData("soc@example", "token", false)]
        [InlineData("", "token", false)]
        [InlineData("soc@example.com", " ", false)]
        public void TheReportingAddressMustBeSmtpAndTheTokenSet(string address, string token, bool valid)
        {
            TestEnvironment.Configure(settings: new { ReportingEmailAddress = address, Token = token });

            Assert.Equal(valid, Configuration.ValidateReportingEmailAddressAndToken());
        }

        [Fact]
        public void AMissingSettingsFileFailsStartUpIntoItsFailureFileUntilItIsBack()
        {
            TestEnvironment.Configure();
            var module = new AddinModule(TestEnvironment.NewOutlook(), TestEnvironment.UserAddress);
            string failureFile = InitializationFailureMessageLogging.GetFileFullPathName("Failure to Load Configuration Values.txt");
            try
            {
                // Deleting the file makes Load throw. SetUpConfigurationManagerInstance returns
                // false instead and writes the message to its failure file.
                File.Delete(TestEnvironment.SettingsPath);
                Assert.Throws<FileNotFoundException>(() => Configuration.Load(TestEnvironment.Armor));
                Assert.False(module.SetUpConfigurationManagerInstance());
                Assert.Contains("Settings.xml' was not found.", File.ReadAllText(failureFile));
                // The settings loaded earlier stay readable after the failed load.
                Assert.Equal("soc@example.com", Configuration.Settings.GetSetting("ReportingEmailAddress"));
            }
            finally
            {
                TestEnvironment.Configure();
            }

            // With the file back, set-up succeeds and removes the failure file.
            Assert.True(module.SetUpConfigurationManagerInstance());
            Assert.False(File.Exists(failureFile));
        }

        [Fact]
        public void TheLanguageFileForTheUiCultureIsUsedElseEnUs()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string french = Path.Combine(Path.GetDirectoryName(TestEnvironment.LanguagePath), "fr-FR.xml");
            try
            {
                File.WriteAllText(french, "<Language><RibbonLabel>Signaler</RibbonLabel></Language>");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                // Configure loads with the fr-FR UI culture, so the French file is chosen.
                TestEnvironment.Configure();
                Assert.Equal("fr-FR", Configuration.Language.LanguageToUse);
                Assert.Equal("Signaler", Configuration.Language.GetSetting("RibbonLabel"));

                // For de-DE the test expects the en-US fallback.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                TestEnvironment.Configure(language: new { RibbonLabel = "Report" });
                Assert.Equal("en-US", Configuration.Language.LanguageToUse);
                Assert.Equal("Report", Configuration.Language.GetSetting("RibbonLabel"));

                // Without the en-US file, the language stays en-US but has no settings.
                File.Delete(TestEnvironment.LanguagePath);
                Configuration.Load(TestEnvironment.Armor);
                Assert.Equal("en-US", Configuration.Language.LanguageToUse);
                Assert.False(Configuration.Language.SettingExists("RibbonLabel"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                File.Delete(french);
                TestEnvironment.Configure();
            }
        }

        [Fact]
        public void TheArmorIsTheSha256OfTheLowercasedAddressOrTheBadArmor()
        {
            string expected;
            using (var sha256 = SHA256.Create())
            {
                // The expected armor hashes the UTF-16 bytes of the lowercase address and writes
                // them as lowercase hex. The module gets a mixed-case address, so a match shows
                // that it lowercases first.
                expected = string.Concat(sha256.ComputeHash(Encoding.Unicode.GetBytes("user@example.com")).Select(b => b.ToString("x2")));
            }
            TestEnvironment.Configure();
            Assert.True(new AddinModule(TestEnvironment.NewOutlook(), "User@Example.COM").SetUpConfigurationManagerInstance());

            Assert.Equal(expected, Configuration.OutlookDefaultEmailAddressArmor);
            Assert.Equal(expected, AddinModule.GenerateArmor("user@example.com"));
            // A string that is not an address, or null, gives the fixed bad-armor value instead of
            // a hash.
            Assert.Equal(BadOrInvalidArmors.BadArmorHash, AddinModule.GenerateArmor("user at example.com"));
            Assert.Equal(BadOrInvalidArmors.BadArmorHash, AddinModule.GenerateArmor(null));
            TestEnvironment.Configure();
        }

        [Theory]
        [InlineData(false, false, "user@example.com", "Session.CurrentUser.AddressEntry: the default email address was determined.")]
        [InlineData(true, false, "user@example.com", "Session.CurrentUser.AddressEntry: the default email address was determined.")]
        [InlineData(false, true, "user@example.com", "Session.Accounts: the default email address was determined.")]
        [InlineData(false, false, "", "Session.Accounts: failed with Exception: none of the 1 accounts has a valid SmtpAddress.")]
        public void TheDefaultAddressComesFromTheCurrentUserElseTheAccounts(bool exchange, bool noAddressEntry, string expected, string message)
        {
            // An empty expected value builds a user whose address is at localhost; the test
            // expects neither source to accept it.
            var outlook = new OutlookStandIn.Application("Test User", expected.Length > 0 ? "user@example.com" : "user@localhost", 16, exchange);
            if (noAddressEntry)
            {
                // Clearing the current user's AddressEntry through reflection forces the fallback
                // to the accounts.
                typeof(OutlookStandIn.Recipient).GetProperty("AddressEntry").SetValue(outlook.Mailbox.CurrentUser, null);
            }
            string failureFile = InitializationFailureMessageLogging.GetFileFullPathName("Failure to Determine Default Users Email Address.txt");
            File.Delete(failureFile);
            try
            {
                bool found = new AddinModule(outlook, null).DetermineOutlookDefaultEmailAddress(out string messages);

                Assert.Equal(expected.Length > 0, found);
                Assert.Equal(expected, Globals.OutlookDefaultUsersEmailAddress);
                Assert.Contains(message, messages);
                // The failure file is written, with the same message, exactly when no address is
                // found.
                Assert.Equal(!found, File.Exists(failureFile) && File.ReadAllText(failureFile).Contains(message));
            }
            finally
            {
                // Restores the global address that the other tests expect.
                Globals.OutlookDefaultUsersEmailAddress = TestEnvironment.UserAddress;
            }
        }
    }
}
