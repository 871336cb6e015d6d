// Stand-in for Add-in Express (AddinExpress.MSO) ribbon components: tab, group, button, menu
// separator and context menu, the ribbon XML built from them, IRibbonUI and IRibbonControl.
// The host reads a control's property with GetProperty(type, context), which raises
// PropertyChanging and returns the value the handlers leave, and clicks a button with DoClick.
// Setting a property in code raises PropertyChanging (context null) and, once the ribbon is
// loaded, invalidates its IRibbonUI so the host asks again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Text;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    /// <summary>
    /// The ribbons a control appears in. The Outlook host loads the three Outlook ones, so a
    /// control on msrPowerPointPresentation alone appears nowhere.
    /// </summary>
    [Flags]
    public enum ADXRibbons
    {
        msrOutlookExplorer = 1,
        msrOutlookMailRead = 2,
        msrOutlookMeetingRequestRead = 4,
        msrPowerPointPresentation = 8
    }

    public enum ADXRibbonControlPropertyType
    {
        Caption,
        Enabled,
        Visible,
        ScreenTip,
        Supertip
    }

    public enum ADXRibbonXControlSize
    {
        Regular,
        Large
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        object Context { get; }
    }

    public class ADXRibbonBeforeLoadEventArgs : EventArgs
    {
        public ADXRibbonBeforeLoadEventArgs(string ribbonId, string xml)
        {
            RibbonId = ribbonId;
            Xml = xml;
        }

        public string RibbonId { get; }

        public string Xml { get; set; }
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value, object context)
        {
            PropertyType = propertyType;
            Value = value;
            Context = context;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }

        public object Value { get; set; }

        /// <summary>
        /// The explorer, inspector or selection the host asks for; null when code sets the property.
        /// </summary>
        public object Context { get; }
    }

    /// <summary>
    /// The IRibbonUI of one loaded ribbon. InvalidateCount grows whenever the host should ask the
    /// controls again.
    /// </summary>
    public class ADXRibbonUI : IRibbonUI
    {
        internal ADXRibbonUI(string ribbonId)
        {
            RibbonId = ribbonId;
        }

        public string RibbonId { get; }

        public int InvalidateCount { get; private set; }

        public void Invalidate()
        {
            InvalidateCount++;
        }
    }

    internal class ADXRibbonControl : IRibbonControl
    {
        public ADXRibbonControl(object context)
        {
            Context = context;
        }

        public object Context { get; }
    }

    public abstract class ADXRibbonComponent : Component
    {
        private readonly Dictionary<ADXRibbonControlPropertyType, object> _values = new Dictionary<ADXRibbonControlPropertyType, object>
        {
            { ADXRibbonControlPropertyType.Enabled, true },
            { ADXRibbonControlPropertyType.Visible, true }
        };

        private bool _raising;

        internal readonly List<ADXRibbonUI> LoadedIn = new List<ADXRibbonUI>();

        protected ADXRibbonComponent(IContainer container)
        {
            container?.Add(this);
        }

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }

        public List<ADXRibbonComponent> Controls { get; } = new List<ADXRibbonComponent>();

        public string Caption
        {
            get { return (string)Get(ADXRibbonControlPropertyType.Caption); }
            set { Set(ADXRibbonControlPropertyType.Caption, value); }
        }

        public bool Enabled
        {
            get { return (bool)Get(ADXRibbonControlPropertyType.Enabled); }
            set { Set(ADXRibbonControlPropertyType.Enabled, value); }
        }

        public bool Visible
        {
            get { return (bool)Get(ADXRibbonControlPropertyType.Visible); }
            set { Set(ADXRibbonControlPropertyType.Visible, value); }
        }

        /// <summary>
        /// The host asks for a property in a context: PropertyChanging gets the current value and
        /// the host gets what the handlers leave in Value.
        /// </summary>
        public object GetProperty(ADXRibbonControlPropertyType propertyType, object context)
        {
            return RaisePropertyChanging(propertyType, Get(propertyType), context);
        }

        private object Get(ADXRibbonControlPropertyType propertyType)
        {
            object value;
            _values.TryGetValue(propertyType, out value);
            return value;
        }

        private void Set(ADXRibbonControlPropertyType propertyType, object value)
        {
            value = RaisePropertyChanging(propertyType, value, null);
            bool changed = !Equals(Get(propertyType), value);
            _values[propertyType] = value;
            if (changed)
            {
                foreach (ADXRibbonUI ui in LoadedIn.ToList())
                {
                    ui.Invalidate();
                }
            }
        }

        /// <summary>
        /// A handler that sets a property of the control it handles does not raise the event
        /// again; the value is stored as it is.
        /// </summary>
        private object RaisePropertyChanging(ADXRibbonControlPropertyType propertyType, object value, object context)
        {
            ADXRibbonPropertyChanging_EventHandler handler = PropertyChanging;
            if (handler == null || _raising)
            {
                return value;
            }
            ADXRibbonPropertyChangingEventArgs e = new ADXRibbonPropertyChangingEventArgs(propertyType, value, context);
            _raising = true;
            try
            {
                ADXAppDomain.Guard(() => handler(this, e));
            }
            finally
            {
                _raising = false;
            }
            return e.Value;
        }

        /// <summary>
        /// The element name and attributes of this control in the ribbon XML.
        /// </summary>
        internal abstract string XmlElement { get; }
    }

    public class ADXRibbonTab : ADXRibbonComponent
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
        }

        public string IdMso { get; set; }

        internal override string XmlElement => string.IsNullOrEmpty(IdMso)
            ? "tab " + ADXRibbonXml.Attr("id", Id) + " getLabel=\"getLabel_Callback\" getVisible=\"getVisible_Callback\""
            : "tab " + ADXRibbonXml.Attr("idMso", IdMso) + " getVisible=\"getVisible_Callback\"";
    }

    public class ADXRibbonGroup : ADXRibbonComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }

        public Color ImageTransparentColor { get; set; }

        internal override string XmlElement =>
            "group " + ADXRibbonXml.Attr("id", Id) + " getLabel=\"getLabel_Callback\" getVisible=\"getVisible_Callback\" getScreentip=\"getScreentip_Callback\" getSupertip=\"getSupertip_Callback\"";
    }

    public class ADXRibbonButton : ADXRibbonComponent
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public Image Glyph { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        /// <summary>
        /// The user clicks the button in the host's context (explorer, inspector or selection).
        /// </summary>
        public void DoClick(object context)
        {
            ADXAppDomain.Guard(() => OnClick?.Invoke(this, new ADXRibbonControl(context), false));
        }

        internal override string XmlElement =>
            "button " + ADXRibbonXml.Attr("id", Id) + (Size == ADXRibbonXControlSize.Large ? " size=\"large\"" : "")
            + " getLabel=\"getLabel_Callback\" getEnabled=\"getEnabled_Callback\" getVisible=\"getVisible_Callback\""
            + " getScreentip=\"getScreentip_Callback\" getSupertip=\"getSupertip_Callback\" getImage=\"getImage_Callback\" onAction=\"onAction_Callback\"";
    }

    public class ADXRibbonMenuSeparator : ADXRibbonComponent
    {
        public ADXRibbonMenuSeparator(IContainer container) : base(container)
        {
        }

        internal override string XmlElement => "menuSeparator " + ADXRibbonXml.Attr("id", Id);
    }

    public class ADXRibbonContextMenu : ADXRibbonComponent
    {
        public ADXRibbonContextMenu(IContainer container) : base(container)
        {
        }

        /// <summary>
        /// Names such as "Outlook.Explorer.ContextMenuMailItem"; the last part is the idMso.
        /// </summary>
        public List<string> ContextMenuNames { get; } = new List<string>();

        internal override string XmlElement => null;
    }

    /// <summary>
    /// Builds the customUI XML of one ribbon, one element to a line, as Add-in Express does.
    /// </summary>
    internal static class ADXRibbonXml
    {
        internal static string Attr(string name, string value)
        {
            return name + "=\"" + SecurityElement.Escape(value ?? string.Empty) + "\"";
        }

        internal static string Build(IEnumerable<ADXRibbonComponent> components, ADXRibbons ribbon, List<ADXRibbonComponent> included)
        {
            List<ADXRibbonComponent> all = components.Where(c => (c.Ribbons & ribbon) != 0).ToList();
            List<ADXRibbonTab> tabs = all.OfType<ADXRibbonTab>().ToList();
            List<ADXRibbonContextMenu> menus = all.OfType<ADXRibbonContextMenu>().ToList();
            if (ribbon == 0 || (tabs.Count == 0 && menus.Count == 0))
            {
                return string.Empty;
            }
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.AppendLine("<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"ribbonLoaded_Callback\">");
            if (tabs.Count > 0)
            {
                xml.AppendLine("  <ribbon>");
                xml.AppendLine("    <tabs>");
                foreach (ADXRibbonTab tab in tabs)
                {
                    AppendControl(xml, tab, ribbon, "      ", included);
                }
                xml.AppendLine("    </tabs>");
                xml.AppendLine("  </ribbon>");
            }
            if (menus.Count > 0)
            {
                xml.AppendLine("  <contextMenus>");
                foreach (ADXRibbonContextMenu menu in menus)
                {
                    foreach (string name in menu.ContextMenuNames)
                    {
                        xml.AppendLine("    <contextMenu " + Attr("idMso", name.Substring(name.LastIndexOf('.') + 1)) + ">");
                        AppendChildren(xml, menu, ribbon, "      ", included);
                        xml.AppendLine("    </contextMenu>");
                    }
                }
                xml.AppendLine("  </contextMenus>");
            }
            xml.AppendLine("</customUI>");
            return xml.ToString();
        }

        private static void AppendControl(StringBuilder xml, ADXRibbonComponent control, ADXRibbons ribbon, string indent, List<ADXRibbonComponent> included)
        {
            included.Add(control);
            string element = control.XmlElement;
            if (control.Controls.Count == 0)
            {
                xml.AppendLine(indent + "<" + element + "/>");
                return;
            }
            xml.AppendLine(indent + "<" + element + ">");
            AppendChildren(xml, control, ribbon, indent + "  ", included);
            xml.AppendLine(indent + "</" + element.Split(' ')[0] + ">");
        }

        private static void AppendChildren(StringBuilder xml, ADXRibbonComponent parent, ADXRibbons ribbon, string indent, List<ADXRibbonComponent> included)
        {
            foreach (ADXRibbonComponent child in parent.Controls.Where(c => (c.Ribbons & ribbon) != 0))
            {
                AppendControl(xml, child, ribbon, indent, included);
            }
        }
    }
}
