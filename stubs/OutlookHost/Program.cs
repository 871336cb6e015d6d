// Stand-in for Outlook starting with the add-in, and for the user in front of it. It does the
// host's part only: registers PelneRix.dll as its installer would, reads the mail files named on
// the command line into the Inbox, loads and connects the registered add-in through the Add-in
// Express stand-in, loads the explorer ribbon, selects the first item, asks the report button's
// state, clicks it as a user would, quits, and prints what it saw.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AddinExpress.MSO;
using CalleZo.Common;
using CalleZo.Common.Logging;

/// <summary>
/// Plays Outlook and its user for one scripted run, in a fixed order: register and load the add-in,
/// connect it, raise explorer activation, load the explorer ribbon, select the first Inbox item,
/// read the button's state, click it, then raise Quit and disconnect. Outlook asks for a control's
/// state again after the add-in invalidates it, but this host reads each visible, caption and
/// enabled value only once, after the selection. It remembers the trace log's length before the
/// add-in starts and searches only the text written after that for Exiting or ExpDate lines. At the
/// end it prints the four folders, the sent files and any failure files.
/// </summary>
internal static class Program
{
    // Outlook's OlDefaultFolders values; the enum is an embedded interop type only PelneRix.dll can name.
    private const int DeletedItems = 3, SentItems = 5, Inbox = 6, Junk = 0x17;

    private static int Main(string[] args)
    {
        ADXAddinModule.RegisterAssembly(typeof(ADXAddinModule).Assembly.Location);
        Console.WriteLine("Registered add-ins in " + ADXAddinModule.RegistryDirectory + ": " + string.Join(", ", ADXAddinModule.GetRegisteredProgIds()));

        var outlook = new OutlookStandIn.Application("Test User", "user@example.com", 16);
        outlook.SentFilesFolder = Path.Combine(Path.GetTempPath(), "OutlookHost-" + Guid.NewGuid().ToString("N"), "Sent");
        foreach (string file in args)
        {
            Folder(outlook, Inbox).Add(OutlookStandIn.MailFile.Load(file));
        }
        string appData = ProductConstants.ProductAppDataFullDirectoryPath;
        string trace = Path.Combine(appData, LoggingUtil.TRACE_FILE_NAME);
        long traceStart = File.Exists(trace) ? new FileInfo(trace).Length : 0;

        Console.WriteLine("Outlook starts; loading PelneRix.AddinModule.");
        ADXAddinModule module = ADXAddinModule.LoadRegistered("PelneRix.AddinModule");
        module.ConnectToHost(outlook, 16);
        ADXOutlookAppEvents events = module.ComponentsOf<ADXOutlookAppEvents>().First();
        OutlookStandIn.Explorer explorer = outlook.Explorer;
        events.RaiseExplorerActivate(explorer);
        string xml = module.LoadRibbon("Microsoft.Outlook.Explorer");
        OutlookStandIn.Folder inbox = Folder(outlook, Inbox);
        object first = inbox.Items.Count > 0 ? inbox.Items[1] : null;
        if (first != null)
        {
            explorer.Select(first);
            events.RaiseExplorerSelectionChange(explorer);
        }
        Console.WriteLine("Selected: " + (first == null ? "nothing (no mail files given)" : ((OutlookStandIn.Item)first).Subject));

        XElement button = xml.Length == 0 ? null : XDocument.Parse(xml).Descendants().FirstOrDefault(e => e.Name.LocalName == "button");
        bool shown = false, enabled = false;
        if (button == null)
        {
            Console.WriteLine("The add-in put no button on the explorer ribbon.");
        }
        else
        {
            // The host shows the button only when it and the group and tab holding it are visible.
            shown = true;
            foreach (XElement element in button.AncestorsAndSelf().TakeWhile(e => e.Name.LocalName != "tabs").Reverse())
            {
                string id = (string)element.Attribute("id") ?? (string)element.Attribute("idMso");
                ADXRibbonComponent control = module.FindRibbonControl(id);
                string fixedVisible = (string)element.Attribute("visible");
                bool visible = fixedVisible != null ? fixedVisible == "true" : (bool)control.GetProperty(ADXRibbonControlPropertyType.Visible, explorer);
                shown &= visible;
                string state = element.Name.LocalName + " " + id + ": visible=" + visible;
                if (element.Attribute("id") != null)
                {
                    state += ", caption='" + control.GetProperty(ADXRibbonControlPropertyType.Caption, explorer) + "'";
                }
                if (element == button)
                {
                    enabled = (bool)control.GetProperty(ADXRibbonControlPropertyType.Enabled, explorer);
                    state += ", enabled=" + enabled;
                }
                Console.WriteLine("  " + state);
            }
        }

        string startLog = File.Exists(trace) ? ReadFrom(trace, traceStart) : string.Empty;
        string[] stops = Regex.Matches(startLog, @"[^\r\n]*(Exiting|ExpDate)[^\r\n]*").Cast<Match>().Select(m => m.Value.Trim()).ToArray();
        if (shown)
        {
            Console.WriteLine("Start-up completed: the report button is shown.");
        }
        else
        {
            Console.WriteLine(stops.Any(s => s.Contains("ExpDate")) ? "Start-up stopped at the expiry check: controls hidden." : "Start-up stopped: controls hidden.");
            foreach (string line in stops)
            {
                Console.WriteLine("  log: " + line);
            }
        }

        if (shown && enabled)
        {
            Console.WriteLine("Clicking the report button.");
            ((ADXRibbonButton)module.FindRibbonControl((string)button.Attribute("id"))).DoClick(explorer);
        }
        else
        {
            Console.WriteLine("Not clicked: a real ribbon delivers no click to a " + (shown ? "disabled" : "hidden") + " button.");
        }

        Console.WriteLine("Outlook quits.");
        events.RaiseQuit();
        module.DisconnectFromHost();

        foreach (int folder in new[] { Inbox, DeletedItems, Junk, SentItems })
        {
            OutlookStandIn.Folder f = Folder(outlook, folder);
            Console.WriteLine(f.Name + ": " + f.Items.Count + " item(s)");
            foreach (OutlookStandIn.Item item in f.Items)
            {
                Console.WriteLine("  " + item.Subject);
            }
        }
        string[] sent = Directory.Exists(outlook.SentFilesFolder) ? Directory.GetFiles(outlook.SentFilesFolder) : new string[0];
        Console.WriteLine("Sent: " + sent.Length + " file(s) in " + outlook.SentFilesFolder);
        foreach (string file in sent)
        {
            Console.WriteLine("  " + file);
        }
        Console.WriteLine("Add-in trace log: " + Local(trace) + (File.Exists(trace) ? "" : " (not written)"));
        foreach (string file in Directory.Exists(appData) ? Directory.GetFiles(appData, "*.txt").Where(f => !Path.GetFileName(f).StartsWith("Trace")) : new string[0])
        {
            Console.WriteLine("Add-in failure file: " + Local(file));
        }
        return 0;
    }

    private static OutlookStandIn.Folder Folder(OutlookStandIn.Application outlook, int defaultFolder)
    {
        Type folderType = typeof(ADXAddinModule).Assembly.GetType("Microsoft.Office.Interop.Outlook.OlDefaultFolders");
        return ((dynamic)outlook.Mailbox).DefaultFolder((dynamic)Enum.ToObject(folderType, defaultFolder));
    }

    private static string ReadFrom(string path, long offset)
    {
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            stream.Position = Math.Min(offset, stream.Length);
            return new StreamReader(stream).ReadToEnd();
        }
    }

    // The add-in builds its paths with backslashes (MONO_IOMAP maps them); shown as the OS has them.
    private static string Local(string path) => path.Replace('\\', Path.DirectorySeparatorChar);
}
