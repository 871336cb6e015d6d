/*
 * Outlook add-in module that offers a "Report Phishing" control, as ribbon buttons on Outlook 2010
 * and later and as command-bar buttons on older versions. The control is enabled only when exactly
 * one mail item or meeting request is selected. A click hands that item, through Globals, to
 * scenario-email or suspicious-email processing. AddinModule_AddinInitialize sets
 * AddinInitializeSuccessful and starts a background registration thread; while RegisterAddinThread
 * is non-null, every enable check leaves the explorer buttons disabled. When that thread ends it
 * sends WM_UPDATE_CONTROLS, and AddinModule_OnSendMessage then re-evaluates the buttons. Event
 * names can be collected in _eventDetails and written out at finalize.
 */
namespace PelneRix
{
    #region Usings...

    using AddinExpress.MSO;
    using CalleZo.Common;
    using CalleZo.Common.Logging;
    using CalleZo.Common.Utilities;
    using CalleZo.ConfigurationManagement;
    using CalleZo.Cryptography;
    using CalleZo.IxteTro.Interval;
    using CalleZo.IxteTro.Registration;
    using CalleZo.PostReportingProcessing.OutboxBackgroundProcessor;
    using PelneRix.Properties;
    using CalleZo.ReportSuspiciousEmail.ProcessingManager;
    using CalleZo.FenvaVioScenarioEmailProcessing;
    using CalleZo.FenvaVioScenarioEmailProcessing.Interfaces;
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using CalleZo.ConfirmationDialogs;

    #endregion Usings...

    #region Attributes...

    // COM identity under which AddinRegister and AddinUnregister register the class; changing
    // either value changes the registration Office uses to find and load the add-in.
    [ProgId("PelneRix.AddinModule")]
    [Guid("601FF7BC-A576-4AE3-BE9B-D820FBCD83A6")]

    #endregion Attributes...

    public partial class AddinModule
    {
        #region Private Constants...

        /// <summary>
        /// The enum is stored as an int so it can be compared directly with the value read from an
        /// item's late-bound Class property in ProcessClickEvent and
        /// IsEmailOrMeetingRequestSelected.
        /// </summary>
        private static int OutlookMailObjectClass = (int)Microsoft.Office.Interop.Outlook.OlObjectClass.olMail;

        /// <summary>
        /// Meeting requests are the only item kind accepted besides mail; every other Class value
        /// is ignored when enabling buttons or handling a click.
        /// </summary>
        private static int OutlookMeetingRequestObjectClass = (int)Microsoft.Office.Interop.Outlook.OlObjectClass.olMeetingRequest;

        #endregion

        #region Private Members...

        /// <summary>
        /// Event names in arrival order, appended by AddEventOrderDetail and numbered by
        /// DoLogEventOrder. The list is also its own lock, because UI event handlers and
        /// finalization both touch it.
        /// </summary>
        private List<string> _eventDetails = new List<string>();

        /// <summary>
        /// Lock that serializes reads and writes of CheckInThread, so a report click cannot start a
        /// second interval check-in while one is still running.
        /// </summary>
        private object CheckInThreadLock
        {
            get;
        } = new object();

        /// <summary>
        /// Lock for RegisterAddinThread. UI handlers read the reference under it to decide whether
        /// buttons must stay disabled, while the registration thread clears the reference under the
        /// same lock when it finishes.
        /// </summary>
        private object RegisterAddinThreadLock
        {
            get;
        } = new object();

        /// <summary>
        /// Backing field for OutlookDefaultEmailAddress. The test constructors set it directly, so
        /// DetermineOutlookDefaultEmailAddress skips the Outlook session lookup whenever it is
        /// already non-empty.
        /// </summary>
        private string _outlookDefaultEmailAddress = string.Empty;

        /// <summary>
        /// Cached result of GenerateArmor. The two-string test constructor fills it in advance, so
        /// the getter returns that value without hashing anything.
        /// </summary>
        private string _outlookDefaultEmailAddressArmor = string.Empty;

        #endregion Private Members...

        #region Constructor...

        /// <summary>
        /// Parameterless constructor used when the host creates the module. The one-argument test
        /// constructor chains to it, so both also build the designer components.
        /// </summary>
        public AddinModule()
            : base()
        {
            // Both handlers are static and only log the exception text; they neither rethrow nor
            // change how the runtime treats the exception.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            ADXAppDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledADXAppDomainException);
            // Makes sure the product's app-data folder exists before any other step runs.
            // CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(ProductConstants.ProductAppDataFullDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(ProductConstants.ProductAppDataFullDirectoryPath);
            }
            // Visual styles are switched on before InitializeComponent creates the WinForms
            // ImageList and before any later dialog is shown.
            Application.EnableVisualStyles();
            InitializeComponent();
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            UnhandledExceptionMessageLogging.LogMessage("An Unhandled Exception has occurred." + Environment.NewLine + Environment.NewLine + args.ExceptionObject.ToString());
        }

        private static void UnhandledADXAppDomainException(object sender, UnhandledExceptionEventArgs args)
        {
            UnhandledExceptionMessageLogging.LogMessage("An Unhandled ADXAppDomain Exception has occurred." + Environment.NewLine + Environment.NewLine + args.ExceptionObject.ToString());
        }

        #endregion Constructor...

        #region Initialization Process

        /// <summary>
        /// Called once from AddinModule_AddinInitialize, and skipped for unit tests. The thread
        /// reference is assigned under the lock, so handlers that check it see a non-null value,
        /// and keep buttons disabled, from the moment the thread starts.
        /// </summary>
        internal void RegisterAddInIfNeeded()
        {
            lock (RegisterAddinThreadLock)
            {
                LoggingUtil.LogDebug("Start Check and Register Addin.");
                RegisterAddinThread = new Thread(RegisterAddIn);
                RegisterAddinThread.Start();
            }
        }

        /// <summary>
        /// Runs on the background thread. It performs a registration check-in only when
        /// NeedsRegistrationCheckIn says one is due. A failed status or an exception is logged and
        /// never reaches the caller.
        /// </summary>
        private void RegisterAddIn()
        {
            try
            {
                RegistrationCheckIn registrationCheckIn = new RegistrationCheckIn();
                if (registrationCheckIn.NeedsRegistrationCheckIn())
                {
                    LoggingUtil.LogDebug("Registration required for user armor " + OutlookDefaultEmailAddressArmor + ". Registering now.");
                    StatusResult doCheckInStatusResult = registrationCheckIn.DoCheckIn(incrementC1: false);
                    if (doCheckInStatusResult.StatusCode != StatusCode.Success)
                    {
                        doCheckInStatusResult.LogErrorAndOrExceptionMessage("Doing Register AddIn", "");
                    }
                }
            }
            catch (Exception e)
            {
                LoggingUtil.LogException(e, "!!! Exception during addin registration !!!");
            }
            finally
            {
                // The reference is cleared before the message is sent, because the
                // WM_UPDATE_CONTROLS handler ends in a button check that returns early with the
                // buttons disabled while RegisterAddinThread is non-null.
                lock (RegisterAddinThreadLock)
                {
                    RegisterAddinThread = null;
                }
                // Raises OnSendMessage with WM_UPDATE_CONTROLS. AddinModule_OnSendMessage then
                // recomputes the command-bar buttons or invalidates the ribbon, so the buttons
                // become usable once registration has finished.
                AddinModule.CurrentInstance.SendMessage(WM_UPDATE_CONTROLS);
            }
        }

        /// <summary>
        /// Runs before Office applies each ribbon's XML. For the explorer ribbon and both
        /// read-inspector ribbons it swaps the built-in tab's getVisible callback for a fixed
        /// visible="true". Other ribbon ids pass through unchanged.
        /// </summary>
        void AddinModule_OnRibbonBeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e)
        {
            try
            {
                LoggingUtil.LogDebug("RibbonLoad called.  GetCustomUI for id: '" + e.RibbonId + "'");

                if (e.RibbonId == "Microsoft.Outlook.Explorer")
                {
                    e.Xml = ReplaceGetVisibleAttribute(this.RibbonTabExplorer.IdMso, e.Xml);
                    // After a failed initialization the explorer button is disabled. The
                    // PropertyChanging handler is detached around the assignment, so this change
                    // is not routed through RibbonButton_PropertyChanging.
                    if (!AddinInitializeSuccessful)
                    {
                        AddEventOrderDetail("AddinModule_OnRibbonBeforeLoad - Ribbon - Explorer - INIT NOT COMPLETE");
                        this.RibbonButtonExplorer.PropertyChanging -= this.RibbonButton_PropertyChanging;
                        this.RibbonButtonExplorer.Enabled = false;
                        this.RibbonButtonExplorer.PropertyChanging += this.RibbonButton_PropertyChanging;
                    }
                    else
                    {
                        AddEventOrderDetail("AddinModule_OnRibbonBeforeLoad - Ribbon - Explorer");
                    }
                }
                else if (e.RibbonId == "Microsoft.Outlook.Mail.Read")
                {
                    AddEventOrderDetail("AddinModule_OnRibbonBeforeLoad - Ribbon - Mail_Read");
                    e.Xml = ReplaceGetVisibleAttribute(this.RibbonTabInspector.IdMso, e.Xml);
                }
                else if (e.RibbonId == "Microsoft.Outlook.MeetingRequest.Read")
                {
                    AddEventOrderDetail("AddinModule_OnRibbonBeforeLoad - Ribbon - MeetingRequest_Read");
                    e.Xml = ReplaceGetVisibleAttribute(this.RibbonTabInspector.IdMso, e.Xml);
                }
            }
            catch (Exception exception)
            {
                // Reading e.RibbonId for the log text may itself throw; the empty catch keeps that
                // from hiding the original exception, which is still logged.
                string extraMessage = string.Empty;
                try
                {
                    extraMessage = "RibbonId = " + e.RibbonId + ".";
                }
                catch
                {
                }
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "AddinModule_OnRibbonBeforeLoad()", extraMessage);
            }
        }

        /// <summary>
        /// Works line by line: the text is split on Environment.NewLine, and only a line that holds
        /// "&lt;tab ", the exact idMso attribute and the getVisible callback is rewritten. Example
        /// with idMso "TabMail": &lt;tab idMso="TabMail" getVisible="getVisible_Callback"&gt;
        /// becomes &lt;tab idMso="TabMail" visible="true"&gt;. Attributes spread over several lines
        /// never match.
        /// </summary>
        private string ReplaceGetVisibleAttribute(string idMso, string xml)
        {
            // A null or empty idMso or xml returns the input unchanged, so the ribbon XML is never
            // lost.
            if (string.IsNullOrEmpty(idMso))
            {
                return xml;
            }
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            List<string> xmlLines = new List<string>(xml.Split(new string[] { Environment.NewLine }, StringSplitOptions.None));
            string elementTab = "<tab ";
            string elementIdMso = "idMso=\"" + idMso + "\"";
            string replaceText = "getVisible=\"getVisible_Callback\"";
            xml = string.Empty;
            for (int i = 0; i < xmlLines.Count; i++)
            {
                if (xmlLines[i].Contains(elementTab) && xmlLines[i].Contains(elementIdMso) && xmlLines[i].Contains(replaceText))
                {
                    xmlLines[i] = xmlLines[i].Replace(replaceText, "visible=\"true\"");
                }
                // A newline is appended after every line, including the last one, so the rebuilt
                // XML always ends with Environment.NewLine.
                xml += xmlLines[i] + Environment.NewLine;
            }
            return xml;
        }

        /// <summary>
        /// When Outlook is about to switch to the Outlook Today view, the explorer ribbon button is
        /// disabled with its PropertyChanging handler detached. No other folder switch changes the
        /// button here; later Enabled callbacks decide its state.
        /// </summary>
        private void ExplorerBeforeFolderSwitch(object sender, ADXOlExplorerBeforeFolderSwitchEventArgs e)
        {
            // Declared outside the try so the catch can report whether the Outlook Today test
            // finished and what it returned.
            bool? isOutlookToday = null;
            try
            {
                AddEventOrderDetail("ExplorerBeforeFolderSwitch");
                if (e.NewFolder is Microsoft.Office.Interop.Outlook.Folder)
                {
                    Microsoft.Office.Interop.Outlook.Folder outlookFolder = e.NewFolder as Microsoft.Office.Interop.Outlook.Folder;
                    isOutlookToday = IsOutlookTodayView(outlookFolder);
                    if (isOutlookToday.Value)
                    {
                        this.RibbonButtonExplorer.PropertyChanging -= this.RibbonButton_PropertyChanging;
                        this.RibbonButtonExplorer.Enabled = false;
                        this.RibbonButtonExplorer.PropertyChanging += this.RibbonButton_PropertyChanging;
                    }
                }
            }
            catch (Exception exception)
            {
                StringBuilder extraMessage = new StringBuilder();
                try
                {
                    if (e.NewFolder is Microsoft.Office.Interop.Outlook.Folder)
                    {
                        extraMessage.AppendLine("e.NewFolder is OutlookFolder.");
                        if(isOutlookToday.HasValue)
                        {
                            extraMessage.AppendLine(string.Format("IsOutlookTodayView is {0}.", isOutlookToday.Value));
                        }
                    }
                }
                catch
                {
                }
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "ExplorerBeforeFolderSwitch()", extraMessage.ToString());
            }
        }

        /// <summary>
        /// Treats a folder as Outlook Today when web view is on, it has no unread items, its parent
        /// is the NameSpace (a store root), and its path has a single segment. Example: "\\Store"
        /// trims to "Store", has no backslash, and gives true; "\\Store\Inbox" still holds a
        /// backslash after trimming and gives false.
        /// </summary>
        private bool IsOutlookTodayView(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {
            if (outlookFolder.WebViewOn && outlookFolder.UnReadItemCount == 0 && outlookFolder.Parent is Microsoft.Office.Interop.Outlook.NameSpace)
            {
                string trimmedPath = outlookFolder.FolderPath.TrimStart('\\');
                if (!trimmedPath.Contains(@"\"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles the legacy item context menu. The button is disabled first, so an early return
        /// or an exception leaves it disabled. It is re-enabled only when registration is not
        /// running and the menu's target is a selection holding exactly one mail item or meeting
        /// request.
        /// </summary>
        private void OutlookAppEvents_ItemContextMenuDisplay(object sender, object commandBar, object target)
        {
            try
            {
                this.ExplorerContextMenuCommandBarButton.Enabled = false;

                lock (RegisterAddinThreadLock)
                {
                    if (RegisterAddinThread != null)
                    {
                        return;
                    }
                }

                if (target is Microsoft.Office.Interop.Outlook.Selection)
                {
                    // The Selection handed to this event belongs to the caller and is not released here.
                    Microsoft.Office.Interop.Outlook.Selection outlookSelection = target as Microsoft.Office.Interop.Outlook.Selection;
                    if (IsEmailOrMeetingRequestSelected(outlookSelection))
                    {
                        this.ExplorerContextMenuCommandBarButton.Enabled = true;
                    }
                }
            }
            catch (Exception exception)
            {
                string extraMessage = string.Empty;
                try
                {
                    if (target is Microsoft.Office.Interop.Outlook.Selection)
                    {
                        extraMessage = "target is OutlookSelection";
                    }
                }
                catch
                {
                }
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "OutlookAppEvents_ItemContextMenuDisplay()", extraMessage);
            }
        }

        /// <summary>
        /// Only Outlook versions before 2010 update their command-bar buttons here; ribbon versions
        /// get their enabled state from RibbonButton_PropertyChanging. Because step is passed as
        /// out, its last assigned value is still visible in the catch.
        /// </summary>
        private void OutlookAppEvents_ExplorerActivate(object sender, object explorer)
        {
            string step = string.Empty;
            try
            {
                AddEventOrderDetail("OutlookAppEvents_ExplorerActivate");
                if (HostMajorVersion < (int)OutlookVersion.OUTLOOK_2010)
                {
                    this.EnableOrDisableExplorerCommandBarButtons(out step);
                }
            }
            catch (Exception exception)
            {
                StringBuilder extraMessage = new StringBuilder();
                try
                {
                    if (HostMajorVersion < (int)OutlookVersion.OUTLOOK_2010)
                    {
                        extraMessage.AppendLine(string.Format("The HostMajorVersion ({0}) is < OutlookVersion.OUTLOOK_2010 ({1}).",
                            this.HostMajorVersion, (int)OutlookVersion.OUTLOOK_2010));
                        extraMessage.AppendLine("Call to EnableOrDisableExplorerCommandBarButtons() threw an exception at step = " + step + ".");
                    }
                }
                catch
                {
                }
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "OutlookAppEvents_ExplorerActivate()", extraMessage.ToString());
            }
        }

        /// <summary>
        /// On Outlook 2010 and later, invalidating the ribbon makes Office query the controls
        /// again, which reaches RibbonButton_PropertyChanging for the Enabled state. RibbonUI stays
        /// null until AddinModule_OnRibbonLoaded has run, so that case is skipped. Older versions
        /// recompute the command-bar buttons directly.
        /// </summary>
        private void OutlookAppEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            string step = string.Empty;
            try
            {
                AddEventOrderDetail("OutlookAppEvents_ExplorerSelectionChange");
                if (HostMajorVersion >= (int)OutlookVersion.OUTLOOK_2010)
                {
                    if (this.RibbonUI != null)
                    {
                        this.RibbonUI.Invalidate();
                    }
                }
                else
                {
                    this.EnableOrDisableExplorerCommandBarButtons(out step);
                }
            }
            catch (Exception exception)
            {
                StringBuilder extraMessage = new StringBuilder();
                try
                {
                    if (HostMajorVersion >= (int)OutlookVersion.OUTLOOK_2010)
                    {
                        extraMessage.AppendLine(string.Format("The HostMajorVersion ({0}) is >= OutlookVersion.OUTLOOK_2010 ({1}).",
                            this.HostMajorVersion, (int)OutlookVersion.OUTLOOK_2010));
                        if (this.RibbonUI != null)
                        {
                            extraMessage.AppendLine("RibbonUI != null.");
                        }
                    }
                    else
                    {
                        extraMessage.AppendLine(string.Format("The HostMajorVersion ({0}) is < OutlookVersion.OUTLOOK_2010 ({1}).",
                            this.HostMajorVersion, (int)OutlookVersion.OUTLOOK_2010));
                        extraMessage.AppendLine("Call to EnableOrDisableExplorerCommandBarButtons() threw an exception at step = " + step + ".");
                    }
                }
                catch
                {
                }
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "OutlookAppEvents_ExplorerSelectionChange()", extraMessage.ToString());
            }
        }

        /// <summary>
        /// Disables both legacy buttons, then enables them only if registration is not running and
        /// the active explorer's selection holds exactly one mail item or meeting request. Every
        /// early return therefore leaves both disabled. step records progress for the callers'
        /// exception logs.
        /// </summary>
        private void EnableOrDisableExplorerCommandBarButtons(out string step)
        {
            Microsoft.Office.Interop.Outlook._Explorer outlookExplorer = null;
            Microsoft.Office.Interop.Outlook.Selection outlookSelection = null;
            try
            {
                step = "Check host version.";
                // The host-version check is repeated here because AddinModule_OnSendMessage and
                // the event handlers are not the only possible callers; on ribbon versions the
                // command-bar buttons are left alone.
                if (this.HostMajorVersion >= (int)OutlookVersion.OUTLOOK_2010)
                {
                    return;
                }

                step = "Disable Explorer buttons.";
                this.ExplorerCommandBarButton.Enabled = false;
                this.ExplorerContextMenuCommandBarButton.Enabled = false;

                step = "Check the Register thread.";
                lock (RegisterAddinThreadLock)
                {
                    if (RegisterAddinThread != null)
                    {
                        return;
                    }
                }

                step = "Call OutlookApplication.ActiveExplorer().";
                outlookExplorer = OutlookApplication.ActiveExplorer();
                if (outlookExplorer == null)
                {
                    LoggingUtil.LogFatal("In method EnableOrDisableExplorerCommandBarButtons(), call to OutlookApplication.ActiveExplorer() returned NULL, which is unexpected. Cannot determine if selected item is a mail or meeting item. Disabling the Reporter button.");
                    return;
                }

                step = "Get outlookExplorer.Selection as type OutlookSelection.";
                outlookSelection = outlookExplorer.Selection;
                if (outlookSelection == null)
                {
                    LoggingUtil.LogDebug("In method EnableOrDisableExplorerCommandBarButtons(), property selection outlookExplorer.Selection returned NULL, which is not unexpected. But, we cannot determine if selected item is a mail or meeting item, so we will disable the Reporter button.");
                    return;
                }

                step = "Call IsEmailOrMeetingRequestSelected().";
                bool enabled = IsEmailOrMeetingRequestSelected(outlookSelection);
                this.ExplorerCommandBarButton.Enabled = enabled;
                this.ExplorerContextMenuCommandBarButton.Enabled = enabled;
            }
            finally
            {
                // The explorer and selection obtained here are released in finally.
                // ReleaseComObject ignores null, so a return taken before either was set is
                // harmless.
                try { ReleaseComObject(outlookExplorer); } catch { }
                try { ReleaseComObject(outlookSelection); } catch { }
            }
        }

        /// <summary>
        /// Reports the first item selected in the active explorer. Each level is checked for null
        /// before indexing; Outlook collections are 1-based, so [1] is the first item. An empty
        /// selection makes the indexer throw, which is logged with the last step. Only item is
        /// released in finally.
        /// </summary>
        private void CommandBarButton_Click(object sender)
        {
            LoggingUtil.LogDebug("CommandBarButton_Click");
            dynamic item = null;
            string step = string.Empty;
            try
            {
                step = "Check OutlookApplication.ActiveExplorer() for null.";
                if (OutlookApplication.ActiveExplorer() == null)
                {
                    return;
                }
                step = "Check OutlookApplication.ActiveExplorer().Selection for null.";
                if (OutlookApplication.ActiveExplorer().Selection == null)
                {
                    return;
                }
                step = "Check OutlookApplication.ActiveExplorer().Selection[1] for null.";
                if (OutlookApplication.ActiveExplorer().Selection[1] == null)
                {
                    return;
                }
                step = "Set item to OutlookApplication.ActiveExplorer().Selection[1].";
                item = OutlookApplication.ActiveExplorer().Selection[1];
                step = "Call ProcessClickEvent().";
                this.ProcessClickEvent(item);
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "CommandBarButton_Click()", step);
            }
            finally
            {
                try { ReleaseComObject(item); } catch { }
                LoggingUtil.LogDebug("CommandBarButton_Click end");
            }
        }

        /// <summary>
        /// Until initialization has succeeded, the inspector group is hidden. After that, only its
        /// caption is supplied, from the RibbonGroupLabel language setting. extraMessage is built
        /// before the try, so it reflects the flag's value at entry.
        /// </summary>
        private void RibbonGroupInspector_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs ribbonPropertyChangingEventArgs)
        {
            string extraMessage = string.Format("AddinInitializeSuccessful = {0}.", this.AddinInitializeSuccessful);
            try
            {
                if (!AddinInitializeSuccessful)
                {
                    AddEventOrderDetail("RibbonGroupINSPECTOR_PropertyChanging - INIT NOT COMPLETE");
                    this.RibbonGroupInspector.Visible = false;
                    return;
                }

                if (ribbonPropertyChangingEventArgs.PropertyType == ADXRibbonControlPropertyType.Caption) //caption
                {
                    AddEventOrderDetail("RibbonGroupINSPECTOR_PropertyChanging - Caption");
                    ribbonPropertyChangingEventArgs.Value = ConfigurationManager.Instance.Language.GetSetting("RibbonGroupLabel");
                }
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "RibbonGroupInspector_PropertyChanging()", extraMessage);
            }
        }

        #endregion Initialization Process

        #region Event Order Logging...

        /// <summary>
        /// Cached answer for LogEventOrder; null means it has not been decided yet.
        /// </summary>
        private bool? _logEventOrder;

        /// <summary>
        /// Decides whether event names are collected. While the configuration is not loaded it
        /// returns true without caching, so events from early initialization are still recorded.
        /// Once loaded, the mere existence of the LogEventOrder setting turns collection on; its
        /// value is not read.
        /// </summary>
        internal bool LogEventOrder
        {
            get
            {
                if (!_logEventOrder.HasValue)
                {
                    if (!ConfigurationManager.IsInstanceLoaded())
                    {
                        return true;
                    }
                    if (ConfigurationManager.Instance.Settings.SettingExists("LogEventOrder"))
                    {
                        _logEventOrder = true;
                    }
                    else
                    {
                        _logEventOrder = false;
                        // When collection turns out to be off, the names gathered before the
                        // configuration loaded are discarded, so they do not stay in memory.
                        lock (_eventDetails)
                        {
                            _eventDetails.Clear();
                        }
                    }
                }
                return _logEventOrder.Value;
            }
        }

        /// <summary>
        /// Records one event name when LogEventOrder is on. The first call after the configuration
        /// loads fixes the cached decision.
        /// </summary>
        internal void AddEventOrderDetail(string eventDetail)
        {
            if (!LogEventOrder)
            {
                return;
            }
            lock (_eventDetails)
            {
                _eventDetails.Add(eventDetail);
            }
        }

        /// <summary>
        /// Writes every collected name as one debug message, numbered from 1, for example "1 -
        /// AddinModule_AddinInitialize". The list is not cleared afterwards.
        /// </summary>
        private void DoLogEventOrder()
        {
            StringBuilder eventOrderMessage = new StringBuilder();
            int eventOrderNumber = 1;
            lock (_eventDetails)
            {
                foreach (string detail in _eventDetails)
                {
                    eventOrderMessage.AppendLine(eventOrderNumber.ToString() + " - " + detail);
                    eventOrderNumber++;
                }
                LoggingUtil.LogDebug("The current order of events is:" + Environment.NewLine + eventOrderMessage.ToString());
            }
        }

        #endregion Event Order Logging

        #region Processing...

        /// <summary>
        /// Non-null while an interval check-in thread runs; set and cleared only under
        /// CheckInThreadLock.
        /// </summary>
        private Thread CheckInThread { get; set; }

        /// <summary>
        /// Accepts only mail items and meeting requests. Anything whose Class cannot be read, or
        /// that has another class, is dropped silently. The item is stored in Globals, because the
        /// processors started by ReportAnItem take no item argument.
        /// </summary>
        private void ProcessClickEvent(dynamic item)
        {
            int itemClass = 0;
            try
            {
                itemClass = (int)item.Class;
            }
            catch
            {
                return;
            }

            if (itemClass != OutlookMailObjectClass && itemClass != OutlookMeetingRequestObjectClass )
            {
                return;
            }

            try
            {
                string subject = string.Empty;
                if (itemClass == OutlookMailObjectClass)
                {
                    // The log text is marked as fixed in its own wording, so its exact words must
                    // stay as they are.
                    LoggingUtil.LogDebug("DO NOT CHANGE THIS LOG LINE SINCE IT IS IMPORTANT REGARDING USER REPORTABLE EMAILS.  BEGIN CLICK COUNT");
                    Globals.OutlookMailItem = (Microsoft.Office.Interop.Outlook._MailItem)item;
                    subject = Globals.OutlookMailItem.Subject;
                }
                else
                {
                    Globals.OutlookMeetingItem = (Microsoft.Office.Interop.Outlook._MeetingItem)item;
                    subject = Globals.OutlookMeetingItem.Subject;
                }

                ReportAnItem(subject);
            }
            finally
            {
                // Both Globals item fields are released and cleared whatever kind of item was
                // handled, so no item reference outlives the click.
                try { ReleaseComObject(Globals.OutlookMailItem); } catch { }
                Globals.OutlookMailItem = null;
                try { ReleaseComObject(Globals.OutlookMeetingItem); } catch { }
                Globals.OutlookMeetingItem = null;
            }
        }

        /// <summary>
        /// Shows the wait cursor and restores it in the inner finally. The scenario processor gets
        /// the first chance; only if it does not treat the email as a scenario email does
        /// suspicious-email processing run. Exceptions are logged, not rethrown, and an interval
        /// check-in is considered afterwards in every case.
        /// </summary>
        private void ReportAnItem(string subject)
        {
            try
            {
                Cursor originalCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    LoggingUtil.LogDebug("Email subject: " + subject + ".");
                    IScenarioEmailProcessor scenarioEmailProcessor = new ScenarioEmailProcessor();
                    bool wasProcessedAsScenarioEmail = scenarioEmailProcessor.ProcessAsPossibleScenarioEmail();
                    if (!wasProcessedAsScenarioEmail)
                    {
                        ISuspiciousEmailProcessor suspiciousEmailProcessor = new SuspiciousEmailProcessor();
                        suspiciousEmailProcessor.ProcessSuspiciousEmail();
                    }
                }
                finally
                {
                    Cursor.Current = originalCursor;
                }
            }
            catch (Exception exception)
            {
                LoggingUtil.LogException(exception, "!!! Exception during reporting an item in method ReportAnItem()!!!");
            }
            finally
            {
                // Forces a collection and waits for finalizers, so runtime wrappers of COM objects
                // from the processing that are no longer referenced get cleaned up now.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            DoIntervalCheckInIfNeeded();
        }

        /// <summary>
        /// Under the lock, a new IntervalCheckIn asks whether a check-in is due, and the same
        /// instance is handed to the thread that does it. If a check-in thread already exists, a
        /// due check-in is only logged, so at most one thread runs.
        /// </summary>
        private void DoIntervalCheckInIfNeeded()
        {
            IntervalCheckIn intervalCheckIn;
            lock (CheckInThreadLock)
            {
                intervalCheckIn = new IntervalCheckIn();
                if (intervalCheckIn.NeedsIntervalCheckIn())
                {
                    if (CheckInThread == null)
                    {
                        LoggingUtil.LogDebug("Interval Check in required. Doing check in.");
                        CheckInThread = new Thread(() => DoIntervalCheckIn(intervalCheckIn));
                        CheckInThread.Start();
                    }
                    else
                    {
                        LoggingUtil.LogDebug("Interval Check in required and a CheckIn operation is already in progress.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the check-in thread. A non-success status is logged. The reference is always
        /// cleared in finally, so a later report can start another check-in.
        /// </summary>
        private void DoIntervalCheckIn(IntervalCheckIn intervalCheckIn)
        {
            try
            {
                StatusResult doCheckInStatusResult = intervalCheckIn.DoCheckIn(incrementC1: false);
                if (doCheckInStatusResult.StatusCode != StatusCode.Success)
                {
                    doCheckInStatusResult.LogErrorAndOrExceptionMessage("Do Interval CheckIn", "");
                }
            }
            finally
            {
                lock (CheckInThreadLock)
                {
                    CheckInThread = null;
                }
            }
        }

        /// <summary>
        /// Releases one reference to a COM object. Null is ignored, and any exception from
        /// Marshal.ReleaseComObject, such as the ArgumentException it throws for an object that is
        /// not a COM object, is swallowed.
        /// </summary>
        public static void ReleaseComObject(object comObject)
        {
            if (comObject == null)
            {
                return;
            }
            try
            {
                Marshal.ReleaseComObject(comObject);
                comObject = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Non-null while the registration thread runs. The Enabled callback, the legacy button
        /// check and the context-menu handler all return early in that state, leaving the explorer
        /// buttons disabled.
        /// </summary>
        private Thread RegisterAddinThread { get; set; }

        /// <summary>
        /// True only when the selection holds exactly one item whose Class is mail or meeting
        /// request. Example: two selected mails give Count 2, so the result is false. The item read
        /// here is released, while the selection stays with the caller.
        /// </summary>
        private bool IsEmailOrMeetingRequestSelected(Microsoft.Office.Interop.Outlook.Selection outlookSelection)
        {
            if (outlookSelection != null && outlookSelection.Count == 1)
            {
                dynamic selectionObject = null;
                try
                {
                    selectionObject = outlookSelection[1];
                    if (selectionObject == null)
                    {
                        return false;
                    }
                    int itemClass = 0;
                    try
                    {
                        itemClass = (int)selectionObject.Class;
                    }
                    catch
                    {
                        return false;
                    }
                    return itemClass == OutlookMailObjectClass || itemClass == OutlookMeetingRequestObjectClass;
                }
                catch (Exception exception)
                {
                    LoggingUtil.LogException(exception, "!!! Exception occurred in IsEmailOrMeetingRequestSelected() during verify is an email or meeting request selected !!!");
                }
                finally
                {
                    try
                    {
                        if (selectionObject != null)
                        {
                            ReleaseComObject(selectionObject);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        #endregion Processing...

        #region Addin Initialization...

        /// <summary>
        /// Counts the add-in as expired when the ExpDate setting is empty, does not decrypt and
        /// parse to ticks, or gives a date on or before today, and also on any exception.
        /// AddinModule_AddinInitialize hides every control when this returns true.
        /// </summary>
        private bool HasExpirationDateExpired()
        {
            try
            {
                string expDate = ConfigurationManager.Instance.Settings.GetSetting("ExpDate");
                if (string.IsNullOrEmpty(expDate))
                {
                    LoggingUtil.LogError("ExpDate is empty. Exiting1...");
                    return true;
                }

                string expDateString = TalvivioCryptography.DecryptTextFromMemory(ByteArrayConvertors.ConvertHexStringToByteArray(expDate));
                long expDateTimeTick;
                if (!long.TryParse(expDateString, out expDateTimeTick))
                {
                    LoggingUtil.LogError("ExpDate is invalid.  Exiting2...");
                    return true;
                }
                DateTime expirationDate = new DateTime(expDateTimeTick);
                // DateTime.Today is midnight, so ticks for today at 00:00 count as expired, while
                // ticks for today at 12:00 stay valid until tomorrow.
                if (expirationDate <= DateTime.Today)
                {
                    LoggingUtil.LogError("ExpDate is expired. Exiting3...");
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                LoggingUtil.LogException(exception, "An exception occurred in HasExpirationDateExpired(). Exiting4...");
                return true;
            }
        }

        #endregion Addin Initalization...

        #region Link Events...

        /// <summary>
        /// Stops a registration thread that is still running and clears its reference, then logs
        /// the stop and stores the current culture name as LastCloseLanguage. The finally part
        /// writes the collected event order and flushes messages cached before logging was created,
        /// even when the first part failed.
        /// </summary>
        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            try
            {
                lock (RegisterAddinThreadLock)
                {
                    if (RegisterAddinThread != null)
                    {
                        try
                        {
                            RegisterAddinThread.Abort();
                        }
                        catch
                        {
                        }
                    }
                    RegisterAddinThread = null;
                }

                LoggingUtil.LogDebug("* Talvivio Reporter stopped.");
                ConfigurationManager.Instance.UserSettings.UpdateSetting("LastCloseLanguage", CultureInfo.CurrentCulture.Name, true);
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "AddinModule_AddinFinalize()", "");
            }
            finally
            {
                try
                {
                    if (LogEventOrder)
                    {
                        AddEventOrderDetail("AddinModule_AddinFinalize()");
                        DoLogEventOrder();
                    }
                }
                catch
                {
                }
                LoggingUtil.EnsurePreLoggingCreationCachedMessagesGetLogged();
            }
        }

        /// <summary>
        /// Records every message in the event order but acts only on WM_UPDATE_CONTROLS, which
        /// RegisterAddIn sends when it finishes. Versions before Outlook 2010 recompute their
        /// command-bar buttons; later versions invalidate the ribbon, provided it has loaded.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            string step = string.Empty;
            try
            {
                AddEventOrderDetail(string.Format("AddinModule_OnSendMessage - {0}", e.Message));
                if (e.Message == WM_UPDATE_CONTROLS)
                {
                    if (this.HostMajorVersion < (int)OutlookVersion.OUTLOOK_2010)
                    {
                        this.EnableOrDisableExplorerCommandBarButtons(out step);
                    }
                    else if (this.RibbonUI != null)
                    {
                        this.RibbonUI.Invalidate();
                    }
                }
            }
            catch (Exception exception)
            {
                StringBuilder extraMessage = new StringBuilder();
                try
                {
                    if (this.HostMajorVersion < (int)OutlookVersion.OUTLOOK_2010)
                    {
                        extraMessage.AppendLine(string.Format("HostMajorVersion ({0}) is less than OutlookVersion.OUTLOOK_2010 ({1}).",
                            this.HostMajorVersion, (int)OutlookVersion.OUTLOOK_2010));
                        extraMessage.AppendLine("Call to EnableOrDisableExplorerCommandBarButtons() threw an exception at step = " + step + ".");
                    }
                    else if (this.RibbonUI != null)
                    {
                        extraMessage.AppendLine("RibbonUI is NOT null.");
                    }
                }
                catch
                {
                }
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "AddinModule_OnSendMessage()", extraMessage.ToString());
            }
        }

        /// <summary>
        /// Set by AddinModule_OnRibbonLoaded and null until then, so every caller checks it before
        /// invalidating.
        /// </summary>
        private AddinExpress.MSO.IRibbonUI RibbonUI { get; set; }

        private void AddinModule_OnRibbonLoaded(object sender, IRibbonUI ribbon)
        {
            try
            {
                AddEventOrderDetail("AddinModule_OnRibbonLoaded");
                this.RibbonUI = ribbon;
                LoggingUtil.LogDebug("RibbonLoad successful.");
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "AddinModule_OnRibbonLoaded()", "");
            }
        }

        /// <summary>
        /// Shared by all three ribbon buttons. Before initialization succeeds it leaves every value
        /// untouched. A blank RibbonLabel means the language file is unusable, so all controls are
        /// hidden, and HideAllControls also detaches this handler. Caption, supertip and screentip
        /// come from language settings. For Enabled, only the two explorer buttons are decided
        /// here; the inspector button returns with its value unchanged.
        /// </summary>
        private void RibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs ribbonPropertyChangingEventArgs)
        {
            string extraMessage = string.Empty;
            try
            {
                if (!AddinInitializeSuccessful)
                {
                    AddEventOrderDetail("RibbonBUTTON_PropertyChanging - INIT NOT COMPLETE");
                    return;
                }

                extraMessage = "Reading setting RibbonLabel to see if the Language file is set up correctly.";
                if (string.IsNullOrWhiteSpace(ConfigurationManager.Instance.Language.GetSetting("RibbonLabel")))
                {
                    RibbonButtonInspector.Visible = false;
                    HideAllControls();
                    LoggingUtil.LogError("Exiting0...");
                    LoggingUtil.LogError("Localization was not set up correctly. It's possible a language file was missing. Please check language files and try again.");
                    return;
                }

                if (ribbonPropertyChangingEventArgs.PropertyType == ADXRibbonControlPropertyType.Caption) //caption
                {
                    extraMessage = "Ribbon property is Caption. Setting value to RibbonLabel.";
                    AddEventOrderDetail("RibbonBUTTON_PropertyChanging - Caption");
                    ribbonPropertyChangingEventArgs.Value = ConfigurationManager.Instance.Language.GetSetting("RibbonLabel");
                }
                else if (ribbonPropertyChangingEventArgs.PropertyType == ADXRibbonControlPropertyType.Supertip) //supertip
                {
                    extraMessage = "Ribbon property is SuperTip. Setting value to RibbonSupertip.";
                    AddEventOrderDetail("RibbonBUTTON_PropertyChanging - SuperTip");
                    ribbonPropertyChangingEventArgs.Value = ConfigurationManager.Instance.Language.GetSetting("RibbonSupertip");
                }
                else if (ribbonPropertyChangingEventArgs.PropertyType == ADXRibbonControlPropertyType.ScreenTip) //screentip
                {
                    extraMessage = "Ribbon property is ScreenTip. Setting value to RibbonScreentip.";
                    AddEventOrderDetail("RibbonBUTTON_PropertyChanging - ScreenTip");
                    ribbonPropertyChangingEventArgs.Value = ConfigurationManager.Instance.Language.GetSetting("RibbonScreentip");
                }
                else
                {
                    extraMessage = "Checking to see if the ribbonPropertyChangingEventArgs.PropertyType is ADXRibbonControlPropertyType.Enabled.";
                    if (ribbonPropertyChangingEventArgs.PropertyType == ADXRibbonControlPropertyType.Enabled) //enable=true
                    {
                        extraMessage = "Checking to see if the sebder is RibbonButtonExplorer or RibbonContextMenuButtonExplorer.";
                        if (sender != this.RibbonButtonExplorer && sender != this.RibbonContextMenuButtonExplorer)
                        {
                            return;
                        }

                        extraMessage = "Disabling the button.";
                        // The explorer button starts out disabled, so each early return below,
                        // such as running registration or an unknown context, leaves it disabled.
                        ribbonPropertyChangingEventArgs.Value = false;

                        extraMessage = "Checking the Register thread.";
                        lock (RegisterAddinThreadLock)
                        {
                            if (RegisterAddinThread != null)
                            {
                                return;
                            }
                        }

                        extraMessage = "Checking to see if the ribbonPropertyChangingEventArgs.Context is OutlookExplorer or OutlookSelection.";
                        // The context is a Selection for the item context menu and an explorer for
                        // the explorer ribbon; any other context keeps the button disabled.
                        if (!(ribbonPropertyChangingEventArgs.Context is Microsoft.Office.Interop.Outlook._Explorer) 
                            && !(ribbonPropertyChangingEventArgs.Context is Microsoft.Office.Interop.Outlook.Selection))
                        {
                            return;
                        }

                        Microsoft.Office.Interop.Outlook.Selection outlookSelection;
                        if (ribbonPropertyChangingEventArgs.Context is Microsoft.Office.Interop.Outlook.Selection)
                        {
                            AddEventOrderDetail("RibbonBUTTON_PropertyChanging - Enabled - OutlookSelection");
                            extraMessage = "ribbonPropertyChangingEventArgs.Context as OutlookSelection.";
                            // The context belongs to the caller and is not released here.
                            outlookSelection = ribbonPropertyChangingEventArgs.Context as Microsoft.Office.Interop.Outlook.Selection;
                            extraMessage = "Setting ribbonPropertyChangingEventArgs.Value to result of call to to IsEmailOrMeetingRequestSelected() 1.";
                            ribbonPropertyChangingEventArgs.Value = IsEmailOrMeetingRequestSelected(outlookSelection);
                        }
                        else
                        {
                            AddEventOrderDetail("RibbonBUTTON_PropertyChanging - Enabled - OutlookExplorer");
                            extraMessage = "ribbonPropertyChangingEventArgs.Context as OutlookExplorer.";
                            Microsoft.Office.Interop.Outlook._Explorer outlookExplorer = ribbonPropertyChangingEventArgs.Context as Microsoft.Office.Interop.Outlook._Explorer;
                            Microsoft.Office.Interop.Outlook.Selection selection = null;
                            try
                            {
                                extraMessage = "Accessing the outlookExplorer.Selection property.";
                                if (outlookExplorer.Selection != null)
                                {
                                    extraMessage = "Setting outlookExplorer.Selection to OutlookSelection type.";
                                    selection = outlookExplorer.Selection;
                                    extraMessage = "Setting ribbonPropertyChangingEventArgs.Value to result of call to to IsEmailOrMeetingRequestSelected() 2.";
                                    ribbonPropertyChangingEventArgs.Value = IsEmailOrMeetingRequestSelected(selection);
                                }
                            }
                            catch (System.Runtime.InteropServices.COMException ex)
                            {
                                // Reading Selection can throw a COM exception while the explorer
                                // shows Outlook Today. That case is only recorded and the button
                                // stays disabled; any other COM exception is rethrown to the outer
                                // catch and logged there.
                                if(((dynamic)ribbonPropertyChangingEventArgs.Context).Caption.StartsWith("Outlook Today"))
                                {
                                    AddEventOrderDetail(string.Format("RibbonBUTTON_PropertyChanging - Enabled - outlookExplorer.Selection COM_EXCEPTION - OUTLOOK TODAY {0}", ex.ErrorCode));
                                }
                                else
                                {
                                    AddEventOrderDetail(string.Format("RibbonBUTTON_PropertyChanging - Enabled - outlookExplorer.Selection COM_EXCEPTION {0}", ex.ErrorCode));
                                    throw ex;
                                }
                            }
                            finally
                            {
                                // Only the Selection read here is released; the explorer is the caller's.
                                try { ReleaseComObject(selection);} catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "RibbonButton_PropertyChanging()", extraMessage);
            }
        }

        /// <summary>
        /// Finds the item from the ribbon control's context; with no item the click does nothing.
        /// The item is passed to ProcessClickEvent and released in finally. origin names the
        /// context kind in the exception log.
        /// </summary>
        private void RibbonButton_Click(object sender, IRibbonControl control, bool pressed)
        {
            LoggingUtil.LogDebug("RibbonButton_Click start");
            dynamic item = null;
            string origin = string.Empty;
            try
            {
                item = this.GetItemFromContext(control.Context, out origin);
                if (item == null)
                {
                    return;
                }

                this.ProcessClickEvent(item);
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "RibbonButton_Click()", "Click source = " + origin + ".");
            }
            finally
            {
                try { ReleaseComObject(item); } catch { }
                LoggingUtil.LogDebug("RibbonButton_Click end");
            }
        }

        /// <summary>
        /// Chooses the lookup by context type: an explorer gives its first selected item, an
        /// inspector its current item, and a selection its first item. Any other context returns
        /// null with an empty origin.
        /// </summary>
        private object GetItemFromContext(object ribbonControlContext, out string origin)
        {
            if (ribbonControlContext is Microsoft.Office.Interop.Outlook._Explorer)
            {
                origin = "OutlookExplorer";
                return GetItemFromExplorer(ribbonControlContext as Microsoft.Office.Interop.Outlook._Explorer);
            }

            if (ribbonControlContext is Microsoft.Office.Interop.Outlook._Inspector)
            {
                origin = "OutlookInspector";
                return GetItemFromInspector(ribbonControlContext as Microsoft.Office.Interop.Outlook._Inspector);
            }

            if (ribbonControlContext is Microsoft.Office.Interop.Outlook.Selection)
            {
                origin = "OutlookSelection";
                return GetItemFromSelection(ribbonControlContext as Microsoft.Office.Interop.Outlook.Selection);
            }
            origin = "";
            return null;
        }

        /// <summary>
        /// Returns null when the selection is null, cannot be read, or is empty, because the
        /// 1-based indexer throws on an empty selection. The selection read here is released in
        /// finally, while the returned item belongs to the caller, which releases it.
        /// </summary>
        private object GetItemFromExplorer(Microsoft.Office.Interop.Outlook._Explorer outlookExplorer)
        {
            Microsoft.Office.Interop.Outlook.Selection explorerSelection = null;
            try
            {
                if (outlookExplorer.Selection == null)
                {
                    return null;
                }
                explorerSelection = outlookExplorer.Selection;
            }
            catch
            {
                return null;
            }
            try
            {
                return explorerSelection[1];
            }
            catch
            {
                return null;
            }
            finally
            {
                try { ReleaseComObject(explorerSelection); } catch { }
            }
        }

        /// <summary>
        /// The item open in the inspector, or null if reading CurrentItem fails.
        /// </summary>
        private object GetItemFromInspector(Microsoft.Office.Interop.Outlook._Inspector outlookInspector)
        {
            try
            {
                return outlookInspector.CurrentItem;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// First item of a selection owned by the caller, so it is not released here; an empty
        /// selection or any other failure gives null.
        /// </summary>
        private object GetItemFromSelection(Microsoft.Office.Interop.Outlook.Selection outlookSelection)
        {
            try
            {
                return outlookSelection[1];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs finalization directly only when Outlook is quitting because of a system shutdown
        /// (the enum member name is as the framework spells it). Cached debug logs are written out
        /// for every quit.
        /// </summary>
        private void OutlookAppEvents_Quit(object sender, EventArgs e)
        {
            try
            {
                if (this.OutlookShutdownBehavior == OutlookShutdownBehavior.SystemShudown)
                {
                    AddinModule_AddinFinalize(this, EventArgs.Empty);
                }

                LoggingUtil.WriteCachedDebugLogsToTraceFile("OutlookAppEvents_Quit() invoked.");
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "OutlookAppEvents_Quit()", "");
            }
        }

        /// <summary>
        /// Supplies the explorer group caption from RibbonGroupLabel after a successful
        /// initialization. Unlike the inspector handler it does not hide the group when
        /// initialization has not completed.
        /// </summary>
        private void RibbonGroupExplorer_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs ribbonPropertyChangingEventArgs)
        {
            string extraMessage = string.Format("AddinInitializeSuccessful = {0}.", this.AddinInitializeSuccessful);
            try
            {
                if (!AddinInitializeSuccessful)
                {
                    AddEventOrderDetail("RibbonGroupEXPLORER_PropertyChanging - INIT NOT COMPLETE");
                    return;
                }

                if (ribbonPropertyChangingEventArgs.PropertyType == ADXRibbonControlPropertyType.Caption) //caption
                {
                    AddEventOrderDetail("RibbonGroupEXPLORER_PropertyChanging - Caption");
                    ribbonPropertyChangingEventArgs.Value = ConfigurationManager.Instance.Language.GetSetting("RibbonGroupLabel");
                }
            }
            catch (Exception exception)
            {
                AdxEventProcessingExceptionMessageLogging.LogException(exception, "RibbonGroupExplorer_PropertyChanging()", extraMessage);
            }
        }

        #endregion Link Events...

        #region Utilities...

        /// <summary>
        /// Holds either the Outlook instance given by the test constructor or the one resolved from
        /// HostApplication.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application _outlookApplication;

        /// <summary>
        /// Resolved lazily from HostApplication and copied to Globals for the processing code. It
        /// throws if read before the framework has set HostApplication. If the host is not an
        /// Outlook Application, the cast yields null and the getter tries again on the next read.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application OutlookApplication
        {
            get
            {
                if (_outlookApplication == null)
                {
                    if (HostApplication == null)
                    {
                        throw new Exception("AddinModule.OutlookApplication access before the HostApplication has been set by the AddinExpress framework");
                    }
                    _outlookApplication = HostApplication as Microsoft.Office.Interop.Outlook.Application;
                    Globals.OutlookApplication = _outlookApplication;
                }
                return _outlookApplication;
            }
        }

        /// <summary>
        /// The setter also copies the address to Globals.OutlookDefaultUsersEmailAddress, so code
        /// outside this class reads the same value.
        /// </summary>
        private string OutlookDefaultEmailAddress
        {
            get
            {
                return _outlookDefaultEmailAddress;
            }
            set
            {
                _outlookDefaultEmailAddress = value;
                Globals.OutlookDefaultUsersEmailAddress = value;
            }
        }

        private string OutlookDefaultEmailAddressArmor
        {
            get
            {
                if (string.IsNullOrEmpty(OutlookDefaultEmailAddress))
                {
                    throw new Exception("OutlookDefaultEmailAddressArmor property referenced when OutlookDefaultEmailAddress is blank/null.");
                }
                if(string.IsNullOrEmpty(_outlookDefaultEmailAddressArmor))
                {
                    _outlookDefaultEmailAddressArmor = GenerateArmor(OutlookDefaultEmailAddress.ToLower());
                }
                return _outlookDefaultEmailAddressArmor;
            }
        }

        /// <summary>
        /// An address that fails the email regular expression, or any exception, yields the shared
        /// BadOrInvalidArmors.BadArmorHash value. A valid address is hashed with
        /// TalvivioCryptography.GetHashSha256ForUnicodeString.
        /// </summary>
        internal static string GenerateArmor(string smtpEmailAddress)
        {
            try
            {
                if (!CalleZo.Common.RegularExpressions.ReporterRegEx.IsDataValid<CalleZo.Common.RegularExpressions.EmailRegEx>(smtpEmailAddress))
                {
                    LoggingUtil.LogError("Cannot generate an Armor because the given email address was invalid. The bad armor hash will be used.");
                    return BadOrInvalidArmors.BadArmorHash;
                }
                return TalvivioCryptography.GetHashSha256ForUnicodeString(smtpEmailAddress);
            }
            catch (Exception exception)
            {
                LoggingUtil.LogException(exception, "There was an error generating the Armor.");
                return BadOrInvalidArmors.BadArmorHash;
            }
        }

        /// <summary>
        /// Set to true only by AddinModule_AddinInitialize, after the address, logging,
        /// configuration, token and expiry checks have all passed. OnRibbonBeforeLoad and the
        /// PropertyChanging handlers read it to keep controls inert until then.
        /// </summary>
        private bool AddinInitializeSuccessful { get; set; }

        #endregion Utilties...
    }
}
