namespace PelneRix
{
    using AddinExpress.MSO;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using CalleZo.Common;
    using CalleZo.Common.Logging;
    using CalleZo.ConfigurationManagement;
    using CalleZo.PostReportingProcessing.OutboxBackgroundProcessor;
    using System.Text;

    public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        #region Addin Constants...

        internal const string ADD_IN_NAME = "PelneRix.AddinModule";
        private const int WM_USER = 0x400;
        private const int WM_UPDATE_CONTROLS = WM_USER + 0x461;   //user update controls

        #endregion Addin Constants...

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ImageList imageList1616;

        #region Outlook Explorer...

        private AddinExpress.MSO.ADXRibbonTab RibbonTabExplorer;

        private AddinExpress.MSO.ADXRibbonGroup RibbonGroupExplorer;

        private AddinExpress.MSO.ADXRibbonButton RibbonButtonExplorer;

        private AddinExpress.MSO.ADXOutlookAppEvents OutlookAppEvents;

        #endregion Outlook Explorer...

        #region Outlook Inspector...

        private AddinExpress.MSO.ADXRibbonTab RibbonTabInspector;

        private AddinExpress.MSO.ADXRibbonGroup RibbonGroupInspector;

        private AddinExpress.MSO.ADXRibbonButton RibbonButtonInspector;

        #endregion Outlook Inspector...

        #region Outlook Explorer Context Menu...

        private AddinExpress.MSO.ADXRibbonContextMenu RibbonContextMenuExplorer;

        private AddinExpress.MSO.ADXRibbonMenuSeparator RibbonMenuSeparatorExplorer;

        private AddinExpress.MSO.ADXRibbonButton RibbonContextMenuButtonExplorer;

        #endregion Outlook Explorer Context Menu...

        #region Outlook Explorer CommandBar...

        private AddinExpress.MSO.ADXOlExplorerCommandBar ExplorerCommandBar;

        private AddinExpress.MSO.ADXCommandBarButton ExplorerCommandBarButton;

        #endregion Outlook Explorer CommandBar...

        #region Outlook Explorer Context Menu CommandBar...

        private AddinExpress.MSO.ADXContextMenu ExplorerContextMenu;

        private AddinExpress.MSO.ADXCommandBarButton ExplorerContextMenuCommandBarButton;

        #endregion Outlook Explorer Context Menu CommandBar...

        #region Component Designer generated code

        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }

        private bool _hideAllControlsInvoked = false;

        private void HideAllControls()
        {
            if (_hideAllControlsInvoked)
            {
                return;
            }
            _hideAllControlsInvoked = true;
            try
            {
                this.ExplorerCommandBar.SupportedApps = ADXOfficeHostApp.ohaAccess;
                this.ExplorerContextMenu.SupportedApps = ADXOfficeHostApp.ohaAccess;
                this.ExplorerContextMenu.SupportedApp = ADXOfficeHostApp.ohaAccess;
                this.RibbonGroupExplorer.Visible = false;
                this.RibbonGroupInspector.Visible = false;
                this.RibbonContextMenuExplorer.Ribbons = ADXRibbons.msrPowerPointPresentation;
                this.PageType = string.Empty;
                this.PageTitle = string.Empty;
                this.OnRibbonBeforeLoad -= this.AddinModule_OnRibbonBeforeLoad;
                this.OnRibbonLoaded -= this.AddinModule_OnRibbonLoaded;
                this.OnSendMessage -= this.AddinModule_OnSendMessage;
                this.RibbonGroupExplorer.PropertyChanging -= this.RibbonGroupExplorer_PropertyChanging;
                this.RibbonButtonExplorer.OnClick -= this.RibbonButton_Click;
                this.RibbonButtonExplorer.PropertyChanging -= this.RibbonButton_PropertyChanging;
                this.RibbonGroupInspector.PropertyChanging -= this.RibbonGroupInspector_PropertyChanging;
                this.RibbonButtonInspector.OnClick -= this.RibbonButton_Click;
                this.RibbonButtonInspector.PropertyChanging -= this.RibbonButton_PropertyChanging;
                this.RibbonContextMenuButtonExplorer.OnClick -= this.RibbonButton_Click;
                this.RibbonContextMenuButtonExplorer.PropertyChanging -= this.RibbonButton_PropertyChanging;
                this.ExplorerCommandBarButton.Click -= this.CommandBarButton_Click;
                this.ExplorerContextMenuCommandBarButton.Click -= this.CommandBarButton_Click;
                this.OutlookAppEvents.ExplorerActivate -= this.OutlookAppEvents_ExplorerActivate;
                this.OutlookAppEvents.ExplorerSelectionChange -= this.OutlookAppEvents_ExplorerSelectionChange;
                this.OutlookAppEvents.ItemContextMenuDisplay -= this.OutlookAppEvents_ItemContextMenuDisplay;
            }
            catch (Exception e)
            {
                LoggingUtil.LogException(e, "An exception occurred in HideAllControls().");
            }
        }

        [ComRegisterFunctionAttribute]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        [ComUnregisterFunctionAttribute]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        internal bool IsUnitTest { get; private set;}

        internal AddinModule(Microsoft.Office.Interop.Outlook.Application outlookApplication, string outlookDefaultEmailAddress) : this()
        {
            IsUnitTest = true;
            _outlookApplication = outlookApplication;
            _outlookDefaultEmailAddress = outlookDefaultEmailAddress;
        }

        internal AddinModule(string outlookDefaultEmailAddress, string outlookDefaultEmailAddressArmor)
        {
            IsUnitTest = true;
            _outlookDefaultEmailAddress = outlookDefaultEmailAddress;
            _outlookDefaultEmailAddressArmor = outlookDefaultEmailAddressArmor;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.RibbonTabExplorer = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.RibbonGroupExplorer = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.RibbonButtonExplorer = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.OutlookAppEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.RibbonTabInspector = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.RibbonGroupInspector = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.RibbonButtonInspector = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.RibbonContextMenuExplorer = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.RibbonMenuSeparatorExplorer = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.RibbonContextMenuButtonExplorer = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExplorerCommandBar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.ExplorerCommandBarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.imageList1616 = new System.Windows.Forms.ImageList(this.components);
            this.ExplorerContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.ExplorerContextMenuCommandBarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.RibbonTabExplorer.Controls.Add(this.RibbonGroupExplorer);
            this.RibbonTabExplorer.Id = "adxRibbonTab_048ca170c0ef4422be78531202780b68";
            this.RibbonTabExplorer.IdMso = "TabMail";
            this.RibbonTabExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.RibbonGroupExplorer.Caption = "Talvivio";
            this.RibbonGroupExplorer.Controls.Add(this.RibbonButtonExplorer);
            this.RibbonGroupExplorer.Id = "adxRibbonGroup_e31ade43d299416d8b183d711409aed9";
            this.RibbonGroupExplorer.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RibbonGroupExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.RibbonGroupExplorer.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.RibbonGroupExplorer_PropertyChanging);
            this.RibbonButtonExplorer.Caption = "Report Phishing";
            this.RibbonButtonExplorer.Glyph = global::PelneRix.Properties.Resources.report32;
            this.RibbonButtonExplorer.Id = "adxRibbonButton_513f5bcb7e4d49f7bc81b66ef6709be7";
            this.RibbonButtonExplorer.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RibbonButtonExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.RibbonButtonExplorer.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.RibbonButtonExplorer.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonButton_Click);
            this.RibbonButtonExplorer.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.RibbonButton_PropertyChanging);
            this.RibbonTabInspector.Controls.Add(this.RibbonGroupInspector);
            this.RibbonTabInspector.Id = "adxRibbonTab_6cd89cfe41794f8287e955ccc4f42c4d";
            this.RibbonTabInspector.IdMso = "TabReadMessage";
            this.RibbonTabInspector.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead)));
            this.RibbonGroupInspector.Caption = "Talvivio";
            this.RibbonGroupInspector.Controls.Add(this.RibbonButtonInspector);
            this.RibbonGroupInspector.Id = "adxRibbonGroup_1225b44d66b04dfc85b605901629148b";
            this.RibbonGroupInspector.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RibbonGroupInspector.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead)));
            this.RibbonGroupInspector.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.RibbonGroupInspector_PropertyChanging);
            this.RibbonButtonInspector.Caption = "Report Phishing";
            this.RibbonButtonInspector.Glyph = global::PelneRix.Properties.Resources.report32;
            this.RibbonButtonInspector.Id = "adxRibbonButton_5a90f7f74ffe4c28960603ec85dc6f29";
            this.RibbonButtonInspector.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RibbonButtonInspector.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead)));
            this.RibbonButtonInspector.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.RibbonButtonInspector.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonButton_Click);
            this.RibbonButtonInspector.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.RibbonButton_PropertyChanging);
            this.RibbonContextMenuExplorer.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuMailItem"});
            this.RibbonContextMenuExplorer.Controls.Add(this.RibbonMenuSeparatorExplorer);
            this.RibbonContextMenuExplorer.Controls.Add(this.RibbonContextMenuButtonExplorer);
            this.RibbonContextMenuExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.RibbonMenuSeparatorExplorer.Id = "adxRibbonMenuSeparator_de588b82314441ac9250f4c9ee14ff9d";
            this.RibbonMenuSeparatorExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.RibbonContextMenuButtonExplorer.Caption = "Report Phishing";
            this.RibbonContextMenuButtonExplorer.Glyph = global::PelneRix.Properties.Resources.report16;
            this.RibbonContextMenuButtonExplorer.Id = "adxRibbonButton_9256f6b4745e4fa3a604a3f6b1a83ceb";
            this.RibbonContextMenuButtonExplorer.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RibbonContextMenuButtonExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.RibbonContextMenuButtonExplorer.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonButton_Click);
            this.RibbonContextMenuButtonExplorer.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.RibbonButton_PropertyChanging);
            this.ExplorerCommandBar.CommandBarName = "Talvivio Reporter";
            this.ExplorerCommandBar.CommandBarTag = "5aba363d-d290-4faa-83c7-eb5820ee5d7d";
            this.ExplorerCommandBar.Controls.Add(this.ExplorerCommandBarButton);
            this.ExplorerCommandBar.Temporary = true;
            this.ExplorerCommandBar.UpdateCounter = 15;
            this.ExplorerCommandBarButton.Caption = "Report Phishing";
            this.ExplorerCommandBarButton.ControlTag = "1fc8666e-d7a0-4452-bb5a-fcedbde0be68";
            this.ExplorerCommandBarButton.Enabled = false;
            this.ExplorerCommandBarButton.Image = 0;
            this.ExplorerCommandBarButton.ImageList = this.imageList1616;
            this.ExplorerCommandBarButton.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.ExplorerCommandBarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.ExplorerCommandBarButton.Temporary = true;
            this.ExplorerCommandBarButton.UpdateCounter = 26;
            this.ExplorerCommandBarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CommandBarButton_Click);
            this.ExplorerContextMenu.CommandBarName = "Context Menu";
            this.ExplorerContextMenu.CommandBarTag = "270042fc-b7a6-445e-9d16-2c779ebfd647";
            this.ExplorerContextMenu.Controls.Add(this.ExplorerContextMenuCommandBarButton);
            this.ExplorerContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.ExplorerContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.ExplorerContextMenu.Temporary = true;
            this.ExplorerContextMenu.UpdateCounter = 9;
            this.ExplorerContextMenuCommandBarButton.BeginGroup = true;
            this.ExplorerContextMenuCommandBarButton.Caption = "Report Phishing";
            this.ExplorerContextMenuCommandBarButton.ControlTag = "7d882d60-5c5f-411e-a3bb-8047b93b8f20";
            this.ExplorerContextMenuCommandBarButton.Image = 0;
            this.ExplorerContextMenuCommandBarButton.ImageList = this.imageList1616;
            this.ExplorerContextMenuCommandBarButton.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.ExplorerContextMenuCommandBarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.ExplorerContextMenuCommandBarButton.Temporary = true;
            this.ExplorerContextMenuCommandBarButton.UpdateCounter = 24;
            this.ExplorerContextMenuCommandBarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CommandBarButton_Click);
            this.imageList1616.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1616.ImageStream")));
            this.imageList1616.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1616.Images.SetKeyName(0, "report16.png");
            this.OutlookAppEvents.HandleEvents = new AddinExpress.MSO.ADXOutlookAppEvents.HandledOutlookEvents(false, false);
            this.OutlookAppEvents.Quit += new System.EventHandler(this.OutlookAppEvents_Quit);
            this.OutlookAppEvents.ExplorerActivate += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.OutlookAppEvents_ExplorerActivate);
            this.OutlookAppEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.OutlookAppEvents_ExplorerSelectionChange);
            this.OutlookAppEvents.ItemContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.OutlookAppEvents_ItemContextMenuDisplay);
            this.OutlookAppEvents.ExplorerBeforeFolderSwitch += new AddinExpress.MSO.ADXOlExplorerBeforeFolderSwitch_EventHandler(this.ExplorerBeforeFolderSwitch);
            this.AddinName = "Talvivio Reporter";
            this.Description = "PelneRix";
            this.DisplayAlerts = false;
            this.PageTitle = "Talvivio";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
            this.OnRibbonBeforeLoad += new AddinExpress.MSO.ADXRibbonBeforeLoad_EventHandler(this.AddinModule_OnRibbonBeforeLoad);
            this.OnRibbonLoaded += new AddinExpress.MSO.ADXRibbonLoaded_EventHandler(this.AddinModule_OnRibbonLoaded);
        }

        #endregion Component Designer generated code
        
        #region Addin Initialization...

        internal void AddinModule_AddinInitialize(object sender, EventArgs ea)
        {
            string step = string.Empty;
            try
            {
                step = "Call AddEventOrderDetail().";
                AddEventOrderDetail("AddinModule_AddinInitialize");
                string processingMessages = string.Empty;
                step = "Call DetermineOutlookDefaultEmailAddress().";
                if(!DetermineOutlookDefaultEmailAddress(out processingMessages))
                {
                    step = "Call HideAllControls() 1.";
                    HideAllControls();
                    return;
                }
                step = "Call SetUpLogging().";
                SetUpLogging(processingMessages);
                if(!SetUpConfigurationManagerInstance())
                {
                    step = "Call HideAllControls() 2.";
                    HideAllControls();
                    return;
                }

                step = "Reading ConfigurationSetting DontEnableSchUseStrongCrypto.";
                bool dontEnableSchUseStrongCrypto = ConfigurationManager.Instance.Settings.GetSettingAsBool("DontEnableSchUseStrongCrypto", false);
                step = string.Format("Calling AppContext.SetSwitch with  dontEnableSchUseStrongCrypto value {0}.", dontEnableSchUseStrongCrypto);
                AppContext.SetSwitch(@"Switch.System.Net.DontEnableSchUseStrongCrypto", dontEnableSchUseStrongCrypto);

                step = "Call ConfigurationManager.Instance.ValidateReportingEmailAddressAndToken().";
                if (!ConfigurationManager.Instance.ValidateReportingEmailAddressAndToken())
                {
                    step = "Call HideAllControls() 3.";
                    HideAllControls();
                    return;
                }
                step = "Call HasExpirationDateExpired().";
                if (HasExpirationDateExpired())
                {
                    step = "Call HideAllControls() 4.";
                    HideAllControls();
                    return;
                }
                AddinInitializeSuccessful = true;

                step = "Call StartOutboxBackgroundProcessorIfNeeded().";
                StartOutboxBackgroundProcessorIfNeeded();
                step = "Call SetUpButtonImages().";
                SetUpButtonImages();
                step = "Call SetUpCommandBarControls().";
                SetUpCommandBarControls();
                step = "Call LogStartMessage().";
                LogStartMessage();
                if (!IsUnitTest)
                {
                    step = "Call RegisterAddInIfNeeded().";
                    RegisterAddInIfNeeded();
                }
                LoggingUtil.LogDebug("Ready.");
                LoggingUtil.WriteCachedDebugLogsToTraceFile("AddinModule_AddinInitialize() complete.");
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "AddinModule_AddinInitialize()", step );
                HideAllControls();
            }
        }

        internal bool DetermineOutlookDefaultEmailAddress(out string processingMessages)
        {
            processingMessages = string.Empty;
            if (string.IsNullOrEmpty(OutlookDefaultEmailAddress))
            {
              OutlookDefaultEmailAddress = DetermineOutlookDefaultEmailAddressHelper.GetOutlookDefaultEmailAddress(OutlookApplication.Session, out processingMessages);
            }
            if (string.IsNullOrEmpty(OutlookDefaultEmailAddress))
            {
                InitializationFailureMessageLogging.LogDetermineDefaultEmailAddressFailure(processingMessages);
                return false;
            }
            return true;
        }

        internal void SetUpLogging(string messagesFromDetermineOutlookDefaultEmailAddress)
        {
            CalleZo.Common.Logging.Constants.CustomerConfiguredLogType loggingType = CalleZo.Common.Logging.Constants.CustomerConfiguredLogType.DisplayMessage;
            int userConfiguredLogLevel = CalleZo.Common.Logging.Constants.UserConfiguredLogLevel.NONE;
            int maxTraceFileLengthInBytes = UserSettingsFile.DEFAULT_TRACE_FILE_MAX_SIZE;
            string errorMessage = string.Empty;
            try
            {
                loggingType = SetupLoggingHelper.GetSettingsFileLogType();
                if (loggingType == CalleZo.Common.Logging.Constants.CustomerConfiguredLogType.FileLogging || loggingType == CalleZo.Common.Logging.Constants.CustomerConfiguredLogType.FileAndDisplayLogging)
                {
                    errorMessage = SetupLoggingHelper.GetTraceLoggingInformation(out userConfiguredLogLevel, out maxTraceFileLengthInBytes, OutlookDefaultEmailAddressArmor);
                }
                LoggingUtil.SetUpLogging(loggingType, userConfiguredLogLevel, maxTraceFileLengthInBytes);
                InitializationFailureMessageLogging.DeleteInitializationFailureFile("Failure To Setup Logging.txt");
                if (!string.IsNullOrEmpty(messagesFromDetermineOutlookDefaultEmailAddress))
                {
                    LoggingUtil.LogDebug(messagesFromDetermineOutlookDefaultEmailAddress);
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    LoggingUtil.LogError(errorMessage);
                }
            }
            catch (Exception exception)
            {
                InitializationFailureMessageLogging.LogSetUpLoggingException(exception);
            }
        }

        internal bool SetUpConfigurationManagerInstance()
        {
            try
            {
                ConfigurationManager.Instance.Load(OutlookDefaultEmailAddressArmor);
                InitializationFailureMessageLogging.DeleteInitializationFailureFile("Failure to Load Configuration Values.txt");
                return true;
            }
            catch (Exception exception)
            {
                InitializationFailureMessageLogging.LogLoadConfigurationException(exception);
                return false;
            }
        }

        internal void StartOutboxBackgroundProcessorIfNeeded()
        {
            if (HostMajorVersion <= (int)OutlookVersion.OUTLOOK_2007)
            {
                bool enabled = ConfigurationManager.Instance.Settings.GetSettingAsBool("LegacyOutlookBackgroundProcessorEnabled", true);
                if (enabled)
                {
                    Microsoft.Office.Interop.Outlook.NameSpace ns = OutlookApplication.GetNamespace("MAPI");
                    if (ns != null)
                    {
                        LoggingUtil.LogDebug("Outlook version is 2007 or less. The OutboxBackgroundProcessor will run to ensure that no emails get caught up in the outbox.");
                        OutboxBackgroundProcessor obProcessor = new OutboxBackgroundProcessor(ns);
                        obProcessor.Start();
                    }
                }
            }
        }

        internal void SetUpButtonImages()
        {
            ButtonImages.LoadButtonImages();
            this.imageList1616.Images.Clear();
            Bitmap img16 = new Bitmap(ButtonImages.Report16Image);
            for (int x = 0; x < img16.Width; x++)
            {
                for (int y = 0; y < img16.Height; y++)
                {
                    bool isTransparent = img16.GetPixel(x, y).A == 0;
                    if (isTransparent)
                    {
                        img16.SetPixel(x, y, Color.Fuchsia);
                    }
                }
            }
            this.imageList1616.Images.Add(img16);
            this.RibbonButtonExplorer.Glyph = ButtonImages.Report32Image;
            this.RibbonButtonInspector.Glyph = ButtonImages.Report32Image;
            this.RibbonContextMenuButtonExplorer.Glyph = ButtonImages.Report16Image;
        }

        internal void SetUpCommandBarControls()
        {
            if (HostMajorVersion < (int)OutlookVersion.OUTLOOK_2010 )
            {
                this.ExplorerCommandBar.CommandBarName = "Talvivio Reporter";
                this.ExplorerCommandBarButton.Caption = ConfigurationManager.Instance.Language.GetSetting("RibbonLabel");
                this.ExplorerCommandBarButton.TooltipText = ConfigurationManager.Instance.Language.GetSetting("RibbonScreentip");
                this.ExplorerContextMenuCommandBarButton.Caption = ConfigurationManager.Instance.Language.GetSetting("RibbonLabel");
            }
            else
            {
                ExplorerCommandBar.UseForRibbon = false;
                ExplorerContextMenu.UseForRibbon = false;
            }
        }

        internal void LogStartMessage()
        {
            StringBuilder consoleMessage = new StringBuilder();
            consoleMessage.Append("* Talvivio Reporter started (" + ProductConstants.PRODUCT_VERSION_OUTLOOK + "). ");
            consoleMessage.Append("OS Version: " + Environment.OSVersion.VersionString + " ");
            consoleMessage.Append("(" + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + "), ");
            consoleMessage.Append("Outlook Version: " + OutlookApplication.Version + ", " + (IntPtr.Size == 8 ? "x64" : "x86") + ".");
            LoggingUtil.LogDebug(consoleMessage.ToString());
        }

        #endregion Addin Initalization...
    }
}
