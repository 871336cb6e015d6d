/*
 * Shows a one-button message dialog whose button closes it. The constructor picks the layout
 * direction, and SetText fills in the title, the message, the button caption and the button's
 * screen-reader name.
 */
using System.Windows;
using System.Windows.Automation;

namespace CalleZo.ConfirmationDialogs
{
    /// <summary>
    /// Interaction logic for ScenarioDialog.xaml
    /// </summary>
    public partial class ScenarioDialog : Window
    {
        public ScenarioDialog(bool mockFlowDirectionIsRightToLeft, bool usingEnglishLanguage)
        {
            InitializeComponent();

            // The mock flag forces right-to-left. Otherwise English keeps the window's existing
            // direction, and any other language follows the current UI culture's text direction.
            if(mockFlowDirectionIsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            } else
            {
                if(!usingEnglishLanguage) this.FlowDirection = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft
                       ? FlowDirection.RightToLeft
                       : FlowDirection.LeftToRight;
            }
        }

        public void SetText(string title, string message, string buttonText, string accScenarioOKButton)
        {
            this.mainWindow.Title = title;
            this.txtBlkMessage.Text = message;
            this.btnOk.Content = buttonText;
            this.btnOk.SetValue(AutomationProperties.NameProperty, accScenarioOKButton);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

       
    }
}
