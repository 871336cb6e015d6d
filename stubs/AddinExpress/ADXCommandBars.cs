// Stand-in for Add-in Express (AddinExpress.MSO) command bars (the Outlook explorer command bar
// and context menu of hosts before the ribbon), their buttons, and ADXOutlookAppEvents. DoClick is
// a user's click on a button; the host reports Outlook's events with the Raise... methods.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);

    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXOlContextMenu_EventHandler(object sender, object commandBar, object target);

    public delegate void ADXOlExplorerBeforeFolderSwitch_EventHandler(object sender, ADXOlExplorerBeforeFolderSwitchEventArgs e);

    public enum ADXMsoButtonStyle
    {
        /// <summary>
        /// Only this style is defined in this stub, with the value 3 that Office's MsoButtonStyle
        /// gives it; the real enum also has other styles, such as icon only and caption only.
        /// </summary>
        msoButtonIconAndCaption = 3
    }

    public class ADXOlExplorerBeforeFolderSwitchEventArgs : EventArgs
    {
        public ADXOlExplorerBeforeFolderSwitchEventArgs(object newFolder)
        {
            NewFolder = newFolder;
        }

        public object NewFolder { get; }
    }

    public class ADXCommandBar : Component
    {
        public ADXCommandBar(IContainer container)
        {
            container?.Add(this);
        }

        public string CommandBarName { get; set; }

        public string CommandBarTag { get; set; }

        public List<ADXCommandBarButton> Controls { get; } = new List<ADXCommandBarButton>();

        public ADXOfficeHostApp SupportedApps { get; set; }

        public bool Temporary { get; set; }

        public int UpdateCounter { get; set; }

        public bool UseForRibbon { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container)
        {
        }
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container)
        {
        }

        public ADXOfficeHostApp SupportedApp { get; set; }
    }

    public class ADXCommandBarButton : Component
    {
        public ADXCommandBarButton(IContainer container)
        {
            container?.Add(this);
        }

        public event ADXClick_EventHandler Click;

        public bool BeginGroup { get; set; }

        public string Caption { get; set; }

        public string ControlTag { get; set; }

        public bool Enabled { get; set; } = true;

        public int Image { get; set; }

        public ImageList ImageList { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXMsoButtonStyle Style { get; set; }

        public bool Temporary { get; set; }

        public string TooltipText { get; set; }

        public int UpdateCounter { get; set; }

        /// <summary>
        /// The user clicks the button.
        /// </summary>
        public void DoClick()
        {
            ADXAppDomain.Guard(() => Click?.Invoke(this));
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container?.Add(this);
        }

        /// <summary>
        /// Kept as the designer sets it; the stand-in raises every event the host reports.
        /// </summary>
        public class HandledOutlookEvents
        {
            public HandledOutlookEvents(bool flag1, bool flag2)
            {
            }
        }

        public HandledOutlookEvents HandleEvents { get; set; }

        public event EventHandler Quit;

        public event ADXOlExplorer_EventHandler ExplorerActivate;

        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

        public event ADXOlContextMenu_EventHandler ItemContextMenuDisplay;

        public event ADXOlExplorerBeforeFolderSwitch_EventHandler ExplorerBeforeFolderSwitch;

        public void RaiseQuit()
        {
            ADXAppDomain.Guard(() => Quit?.Invoke(this, EventArgs.Empty));
        }

        public void RaiseExplorerActivate(object explorer)
        {
            ADXAppDomain.Guard(() => ExplorerActivate?.Invoke(this, explorer));
        }

        public void RaiseExplorerSelectionChange(object explorer)
        {
            ADXAppDomain.Guard(() => ExplorerSelectionChange?.Invoke(this, explorer));
        }

        /// <param name="target">What was right-clicked, e.g. the explorer's Selection.</param>
        public void RaiseItemContextMenuDisplay(object commandBar, object target)
        {
            ADXAppDomain.Guard(() => ItemContextMenuDisplay?.Invoke(this, commandBar, target));
        }

        public void RaiseExplorerBeforeFolderSwitch(object newFolder)
        {
            ADXAppDomain.Guard(() => ExplorerBeforeFolderSwitch?.Invoke(this, new ADXOlExplorerBeforeFolderSwitchEventArgs(newFolder)));
        }
    }
}
