// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module base class, its app-domain
// exception event and its registration. The host program plays the part of Office: it connects
// the module (ConnectToHost), loads ribbons (LoadRibbon), asks controls for their properties,
// clicks them, reports Outlook events through ADXOutlookAppEvents and disconnects the module.
// Registration (ADXRegister) writes a small "<ProgId>.addin" text file into RegistryDirectory;
// LoadRegistered(progId) creates the registered module from it, as Office would.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);

    public delegate void ADXRibbonLoaded_EventHandler(object sender, IRibbonUI ribbon);

    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaOutlook = 1,
        ohaAccess = 2
    }

    /// <summary>
    /// Why Outlook quits; the host sets it on the module before reporting Quit.
    /// </summary>
    public enum OutlookShutdownBehavior
    {
        Normal = 0,
        SystemShudown = 1
    }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message)
        {
            Message = message;
        }

        public int Message { get; }
    }

    /// <summary>
    /// Exceptions thrown by add-in handlers of events the framework raises are reported here
    /// instead of reaching the host. With no subscriber they are rethrown.
    /// </summary>
    public static class ADXAppDomain
    {
        public static event UnhandledExceptionEventHandler UnhandledException;

        internal static void Guard(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception exception)
            {
                UnhandledExceptionEventHandler handler = UnhandledException;
                if (handler == null)
                {
                    throw;
                }
                handler(null, new UnhandledExceptionEventArgs(exception, false));
            }
        }
    }

    public class ADXAddinModule : Component
    {
        #region Designer Properties...

        private IContainer _container;

        public string AddinName { get; set; }

        public string Description { get; set; }

        public bool DisplayAlerts { get; set; }

        public string PageTitle { get; set; }

        public string PageType { get; set; }

        public bool RegisterForAllUsers { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>
        /// The components the designer created: ribbon controls, command bars, application events.
        /// </summary>
        public virtual IContainer GetContainer()
        {
            if (_container == null)
            {
                _container = new Container();
            }
            return _container;
        }

        public virtual void UninstallControls()
        {
        }

        #endregion Designer Properties...

        #region Host Connection...

        public event ADXEvents_EventHandler AddinInitialize;

        public event ADXEvents_EventHandler AddinFinalize;

        public event ADXSendMessage_EventHandler OnSendMessage;

        public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;

        public event ADXRibbonLoaded_EventHandler OnRibbonLoaded;

        /// <summary>
        /// The module that the host connected last.
        /// </summary>
        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }

        public int HostMajorVersion { get; private set; }

        public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }

        /// <summary>
        /// The host loads the add-in: HostApplication and HostMajorVersion are set, then
        /// AddinInitialize is raised.
        /// </summary>
        public void ConnectToHost(object hostApplication, int hostMajorVersion)
        {
            HostApplication = hostApplication;
            HostMajorVersion = hostMajorVersion;
            CurrentInstance = this;
            ADXAppDomain.Guard(() => AddinInitialize?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// The host unloads the add-in: AddinFinalize is raised.
        /// </summary>
        public void DisconnectFromHost()
        {
            ADXAppDomain.Guard(() => AddinFinalize?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// OnSendMessage is raised at once on the calling thread; there is no message loop here.
        /// </summary>
        public void SendMessage(int message)
        {
            ADXAppDomain.Guard(() => OnSendMessage?.Invoke(this, new ADXSendMessageEventArgs(message)));
        }

        #endregion Host Connection...

        #region Ribbon...

        private static readonly Dictionary<string, ADXRibbons> RibbonIds = new Dictionary<string, ADXRibbons>
        {
            { "Microsoft.Outlook.Explorer", ADXRibbons.msrOutlookExplorer },
            { "Microsoft.Outlook.Mail.Read", ADXRibbons.msrOutlookMailRead },
            { "Microsoft.Outlook.MeetingRequest.Read", ADXRibbons.msrOutlookMeetingRequestRead }
        };

        private readonly Dictionary<string, ADXRibbonUI> _ribbonUIs = new Dictionary<string, ADXRibbonUI>();

        public IEnumerable<T> ComponentsOf<T>()
        {
            return GetContainer().Components.OfType<T>();
        }

        /// <summary>
        /// The ribbon control with this Id (or, for built-in tabs, IdMso), or null.
        /// </summary>
        public ADXRibbonComponent FindRibbonControl(string id)
        {
            return ComponentsOf<ADXRibbonComponent>().FirstOrDefault(c => c.Id == id || (c is ADXRibbonTab && ((ADXRibbonTab)c).IdMso == id));
        }

        /// <summary>
        /// Office asks for the XML of one ribbon: the module's tabs and context menus whose Ribbons
        /// include it go through OnRibbonBeforeLoad, and when XML is left OnRibbonLoaded follows
        /// with the ribbon's IRibbonUI. Returns the XML the host is to show ("" for none).
        /// </summary>
        public string LoadRibbon(string ribbonId)
        {
            ADXRibbons ribbon;
            RibbonIds.TryGetValue(ribbonId ?? string.Empty, out ribbon);
            List<ADXRibbonComponent> included = new List<ADXRibbonComponent>();
            ADXRibbonBeforeLoadEventArgs e = new ADXRibbonBeforeLoadEventArgs(ribbonId, ADXRibbonXml.Build(ComponentsOf<ADXRibbonComponent>(), ribbon, included));
            ADXAppDomain.Guard(() => OnRibbonBeforeLoad?.Invoke(this, e));
            if (string.IsNullOrEmpty(e.Xml))
            {
                return string.Empty;
            }
            ADXRibbonUI ui = new ADXRibbonUI(ribbonId);
            _ribbonUIs[ribbonId] = ui;
            foreach (ADXRibbonComponent control in included)
            {
                control.LoadedIn.RemoveAll(u => u.RibbonId == ribbonId);
                control.LoadedIn.Add(ui);
            }
            ADXAppDomain.Guard(() => OnRibbonLoaded?.Invoke(this, ui));
            return e.Xml;
        }

        /// <summary>
        /// The IRibbonUI handed out when this ribbon was loaded, or null.
        /// </summary>
        public ADXRibbonUI GetRibbonUI(string ribbonId)
        {
            ADXRibbonUI ui;
            _ribbonUIs.TryGetValue(ribbonId, out ui);
            return ui;
        }

        #endregion Ribbon...

        #region Registration...

        /// <summary>
        /// Where registrations are kept: $ADX_ADDIN_REGISTRY, or "AddinExpress.MSO" under the
        /// user's application data.
        /// </summary>
        public static string RegistryDirectory
        {
            get
            {
                string directory = Environment.GetEnvironmentVariable("ADX_ADDIN_REGISTRY");
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AddinExpress.MSO");
                }
                return directory;
            }
        }

        /// <summary>
        /// Records the add-in: ProgId (from ProgIdAttribute), Guid, type, assembly path, and the
        /// module's AddinName and Description (read from a module created for this).
        /// </summary>
        public static void ADXRegister(Type t)
        {
            string addinName, description;
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            {
                addinName = module.AddinName;
                description = module.Description;
            }
            Directory.CreateDirectory(RegistryDirectory);
            File.WriteAllLines(RegistrationFile(ProgIdOf(t)), new[]
            {
                "ProgId=" + ProgIdOf(t),
                "Guid=" + t.GUID.ToString("B").ToUpperInvariant(),
                "Type=" + t.FullName,
                "Assembly=" + t.Assembly.Location,
                "FriendlyName=" + addinName,
                "Description=" + description
            });
        }

        public static void ADXUnregister(Type t)
        {
            File.Delete(RegistrationFile(ProgIdOf(t)));
        }

        /// <summary>
        /// Does what regasm does for an add-in assembly: calls the [ComRegisterFunction] (or, with
        /// unregister, [ComUnregisterFunction]) methods of its add-in module types.
        /// </summary>
        public static void RegisterAssembly(string assemblyPath, bool unregister = false)
        {
            Type attribute = unregister ? typeof(ComUnregisterFunctionAttribute) : typeof(ComRegisterFunctionAttribute);
            Assembly assembly = LoadAddinAssembly(assemblyPath);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that cannot load here (WPF dialogs under Mono) are no add-in modules.
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types.Where(t => typeof(ADXAddinModule).IsAssignableFrom(t)))
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(attribute, false))
                    {
                        method.Invoke(null, new object[] { type });
                    }
                }
            }
        }

        public static string[] GetRegisteredProgIds()
        {
            if (!Directory.Exists(RegistryDirectory))
            {
                return new string[0];
            }
            return Directory.GetFiles(RegistryDirectory, "*.addin").Select(Path.GetFileNameWithoutExtension).OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// The recorded values (ProgId, Guid, Type, Assembly, FriendlyName, Description), or null
        /// when the ProgId is not registered.
        /// </summary>
        public static Dictionary<string, string> GetRegistration(string progId)
        {
            string file = RegistrationFile(progId);
            if (!File.Exists(file))
            {
                return null;
            }
            return File.ReadAllLines(file).Where(l => l.Contains("=")).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        /// <summary>
        /// Creates the module registered under this ProgId from its assembly. It is not connected yet.
        /// </summary>
        public static ADXAddinModule LoadRegistered(string progId)
        {
            Dictionary<string, string> registration = GetRegistration(progId);
            if (registration == null)
            {
                throw new InvalidOperationException("No add-in is registered as " + progId + " in " + RegistryDirectory + ".");
            }
            Type type = LoadAddinAssembly(registration["Assembly"]).GetType(registration["Type"], true);
            return (ADXAddinModule)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The add-in runs from its own folder: assemblies it needs that the host cannot find
        /// (e.g. the resource reader of its embedded resources) are loaded from beside it.
        /// </summary>
        private static Assembly LoadAddinAssembly(string assemblyPath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(assemblyPath));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string path = Path.Combine(directory, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            return Assembly.LoadFrom(assemblyPath);
        }

        private static string ProgIdOf(Type t)
        {
            ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return progId != null ? progId.Value : t.FullName;
        }

        private static string RegistrationFile(string progId)
        {
            return Path.Combine(RegistryDirectory, progId + ".addin");
        }

        #endregion Registration...
    }
}
