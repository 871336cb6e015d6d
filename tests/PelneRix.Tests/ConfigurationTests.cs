using System.IO;
using CalleZo.ConfigurationManagement;
using Xunit;

namespace PelneRix.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void UpdatedAndIncrementedUserSettingsSurviveANewLoad()
        {
            TestEnvironment.Configure(userSettings: new { c1 = 4 });
            ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c1, true);
            ConfigurationManager.Instance.UserSettings.UpdateSetting("LastCloseLanguage", "de-DE", true);

            ConfigurationManager.Instance.Load(TestEnvironment.Armor);

            Assert.Equal(5, ConfigurationManager.Instance.UserSettings.GetSettingAsInt(Settings.c1, 0));
            Assert.Equal("de-DE", ConfigurationManager.Instance.UserSettings.GetSetting("LastCloseLanguage"));
            Assert.StartsWith(TestEnvironment.Root, TestEnvironment.UserSettingsPath);
        }
    }
}
