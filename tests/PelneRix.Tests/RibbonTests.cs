/*
 * Drives the add-in module's ribbon against an OutlookStandIn application and checks what its
 * callbacks return. Each test configures the settings and language files, builds a fresh Outlook,
 * hosts an AddinModule on it and loads one or more ribbons. It then reads control properties
 * through Hosted.Get, with an explorer, inspector or selection as context. Together the tests
 * cover the rewritten tab XML, the language-file texts, when the explorer and context-menu buttons
 * enable, and how often the explorer ribbon is invalidated.
 */
using System;
using System.Linq;
using AddinExpress.MSO;
using OutlookStandIn;
using Xunit;
using Property = AddinExpress.MSO.ADXRibbonControlPropertyType;

namespace PelneRix.Tests
{
    public class RibbonTests
    {
        // Ribbon loading.
        [Fact]
        public void LoadingTheRibbonsShowsTheTabsAndHoldsTheExplorerButtonOffUntilStartUpSucceeds()
        {
            TestEnvironment.Configure();
            var outlook = TestEnvironment.NewOutlook(16);
            // One selected mail item would enable the button, so start-up state is the only thing
            // holding it off below.
            outlook.Explorer.Select(new MailItem());
            // The module comes from Hosted.Connected, and the assertions below show
            // AddinInitializeSuccessful still false at this point.
            using (AddinModule module = Hosted.Connected(outlook, 16))
            {
                // The read-message ribbons load before the explorer one, so the explorer ribbon is
                // the last loaded and the one whose invalidations are counted at the end.
                string mailRead = module.LoadRibbon(Hosted.MailRead), meetingRead = module.LoadRibbon(Hosted.MeetingRead);
                string explorer = module.LoadRibbon(Hosted.Explorer);
                Assert.Contains("<tab idMso=\"TabMail\" visible=\"true\">", explorer);
                // Only the tab line is rewritten: the group and both buttons keep their callbacks.
                Assert.Equal(3, explorer.Split(new[] { "getVisible=" }, StringSplitOptions.None).Length - 1);
                Assert.All(new[] { mailRead, meetingRead }, xml => Assert.Contains("<tab idMso=\"TabReadMessage\" visible=\"true\">", xml));
                Assert.False((bool)Hosted.Get(module, Hosted.ExplorerButton, Property.Enabled, outlook.Explorer));
                // Until then the explorer group keeps its designer caption and the inspector group hides.
                ADXRibbonGroup[] groups = module.ComponentsOf<ADXRibbonGroup>().ToArray();
                Assert.Equal("Talvivio", groups[0].GetProperty(Property.Caption, outlook.Explorer));
                // This caption request, made with an inspector as context, is issued only for its
                // effect on the group's Visible flag; its value is not checked.
                groups[1].GetProperty(Property.Caption, new Inspector(new MailItem()));
                Assert.False(groups[1].Visible);

                // With the selection unchanged, setting this member alone turns the same callback
                // from false to true.
                Hosted.Set(module, "AddinInitializeSuccessful", true);
                Assert.True((bool)Hosted.Get(module, Hosted.ExplorerButton, Property.Enabled, outlook.Explorer));

                // The ribbon loaded last is refreshed on selection changes and WM_UPDATE_CONTROLS only.
                Hosted.Events(module).RaiseExplorerSelectionChange(outlook.Explorer);
                // A message one past WM_UPDATE_CONTROLS causes no refresh, so the count is one
                // from the selection change plus one from WM_UPDATE_CONTROLS.
                module.SendMessage(Hosted.WM_UPDATE_CONTROLS + 1);
                module.SendMessage(Hosted.WM_UPDATE_CONTROLS);
                Assert.Equal(2, module.GetRibbonUI(Hosted.Explorer).InvalidateCount);
            }
        }

        // Button and group properties.
        [Fact]
        public void ButtonsAndGroupsTakeTheLanguageFileTextsAndEnableForOneMailItem()
        {
            // Each property of the anonymous object replaces the element of that name in the
            // shipped language file.
            TestEnvironment.Configure(language: new { RibbonLabel = "Melden", RibbonSupertip = "Super", RibbonScreentip = "Screen", RibbonGroupLabel = "Gruppe" });
            var outlook = TestEnvironment.NewOutlook(16);
            outlook.Explorer.Select(new MailItem());
            using (AddinModule module = Hosted.Started(outlook, 16))
            {
                module.LoadRibbon(Hosted.MailRead);
                module.LoadRibbon(Hosted.Explorer);
                foreach (string button in new[] { Hosted.ExplorerButton, Hosted.InspectorButton, Hosted.ContextMenuButton })
                {
                    Assert.Equal("Melden", Hosted.Get(module, button, Property.Caption, outlook.Explorer));
                    Assert.Equal("Super", Hosted.Get(module, button, Property.Supertip, outlook.Explorer));
                    Assert.Equal("Screen", Hosted.Get(module, button, Property.ScreenTip, outlook.Explorer));
                }
                Assert.All(module.ComponentsOf<ADXRibbonGroup>(), g => Assert.Equal("Gruppe", g.GetProperty(Property.Caption, outlook.Explorer)));
                Assert.True((bool)Hosted.Get(module, Hosted.ExplorerButton, Property.Enabled, outlook.Explorer));
            }
        }

        /// <summary>
        /// Each case string lists the selected items; the word registering is not an item but
        /// switches on the registering state.
        /// </summary>
        [Theory]
        [InlineData("meeting", true)]
        [InlineData("mail mail", false)]
        [InlineData("other", false)]
        [InlineData("mail registering", false)]
        public void ExplorerButtonsEnableOnlyForOneMailOrMeetingRequestAndNotWhileRegistering(string selection, bool enabled)
        {
            TestEnvironment.Configure();
            var outlook = TestEnvironment.NewOutlook(16);
            // mail and meeting become items, and any other word is selected as a plain string, so
            // other gives one item that is neither; registering and empty pieces are dropped.
            outlook.Explorer.Select(selection.Split(' ').Where(s => s.Length > 0 && s != "registering").Select(s =>
                s == "mail" ? new MailItem() : s == "meeting" ? new MeetingItem() : (object)s).ToArray());
            using (AddinModule module = Hosted.Started(outlook, 16))
            {
                if (selection.Contains("registering"))
                {
                    // A Thread object that is never started, put in this member, is enough to keep
                    // both buttons off in the mail registering case.
                    Hosted.Set(module, "RegisterAddinThread", new System.Threading.Thread(() => { }));
                }
                module.LoadRibbon(Hosted.Explorer);

                Assert.Equal(enabled, Hosted.Get(module, Hosted.ExplorerButton, Property.Enabled, outlook.Explorer));
                // The context-menu button is asked with the explorer's selection as context
                // instead of the explorer, and must agree with the explorer button.
                Assert.Equal(enabled, Hosted.Get(module, Hosted.ContextMenuButton, Property.Enabled, outlook.Explorer.Selection));
            }
        }

        [Fact]
        public void WithoutARibbonLabelInTheLanguageFileEverythingIsHidden()
        {
            // A null value makes Write remove the RibbonLabel element from the language file
            // rather than empty it.
            TestEnvironment.Configure(language: new { RibbonLabel = (string)null });
            var outlook = TestEnvironment.NewOutlook(16);
            using (AddinModule module = Hosted.Started(outlook, 16))
            {
                module.LoadRibbon(Hosted.Explorer);

                Hosted.Get(module, Hosted.ExplorerButton, Property.Caption, outlook.Explorer);

                Assert.False(module.FindRibbonControl(Hosted.InspectorButton).Visible);
                Hosted.AssertAllHidden(module);
            }
        }

        // Outlook Today.
        [Fact]
        public void SwitchingToOutlookTodayTurnsTheExplorerButtonOff()
        {
            TestEnvironment.Configure();
            var outlook = TestEnvironment.NewOutlook(16);
            using (AddinModule module = Hosted.Started(outlook, 16))
            {
                module.LoadRibbon(Hosted.Explorer);
                ADXRibbonComponent button = module.FindRibbonControl(Hosted.ExplorerButton);
                Assert.True(button.Enabled);

                // Switching to the mailbox root counts as Outlook Today here, and that one switch
                // gives exactly one invalidation.
                Hosted.Events(module).RaiseExplorerBeforeFolderSwitch(outlook.Mailbox.Root);

                Assert.False(button.Enabled);
                Assert.Equal(1, module.GetRibbonUI(Hosted.Explorer).InvalidateCount);
            }
        }

        /// <summary>
        /// Each case misses one condition of Outlook Today, so the button stays enabled: the wrong
        /// folder, an unread item in the root, or the root's web view off.
        /// </summary>
        [Theory]
        [InlineData("inbox with web view")]
        [InlineData("root with unread mail")]
        [InlineData("root without web view")]
        public void OnlyTheMailboxRootWithItsWebViewAndNothingUnreadIsOutlookToday(string folder)
        {
            TestEnvironment.Configure();
            var outlook = TestEnvironment.NewOutlook(16);
            Folder root = outlook.Mailbox.Root, inbox = TestEnvironment.Folder(outlook, TestEnvironment.Inbox);
            inbox.WebViewOn = true;
            root.WebViewOn = folder != "root without web view";
            if (folder == "root with unread mail")
            {
                root.Add(new MailItem { UnRead = true });
            }
            using (AddinModule module = Hosted.Started(outlook, 16))
            {
                Hosted.Events(module).RaiseExplorerBeforeFolderSwitch(folder.StartsWith("root") ? root : inbox);

                Assert.True(module.FindRibbonControl(Hosted.ExplorerButton).Enabled);
            }
        }
    }
}
