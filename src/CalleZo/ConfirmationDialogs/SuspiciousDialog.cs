/*
 * Shows an OK/Cancel confirmation dialog with an optional comments box and up to four optional
 * checkboxes, and exposes the user's choices as properties to read after it closes. SetText should
 * run before the dialog is shown: blank label or checkbox text collapses that control, and the OK
 * handler copies values only from visible controls. Cancel closes without setting anything, so
 * OkButtonClicked stays false and the results keep their defaults. Two input handlers keep the
 * comments at no more than 1000 characters.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Automation;

namespace CalleZo.ConfirmationDialogs
{
    /// <summary>
    /// Interaction logic for SuspiciousDialog.xaml
    /// </summary>
    public partial class SuspiciousDialog : Window
    {
        /// <summary>
        /// Upper bound on comment length, used both as the text box MaxLength and by the truncation
        /// in the input handlers.
        /// </summary>
        private const int COMMENTS_MAX_LENGTH = 1000;

        /// <summary>
        /// Same direction rule as the scenario dialog: the mock flag forces right-to-left, and
        /// non-English runs follow the UI culture.
        /// </summary>
        public SuspiciousDialog(bool mockFlowDirectionIsRightToLeft, bool usingEnglishLanguage)
        {
            InitializeComponent();

            if (mockFlowDirectionIsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                if (!usingEnglishLanguage) this.FlowDirection = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft
                       ? FlowDirection.RightToLeft
                       : FlowDirection.LeftToRight;
            }
        }

        public void SetText(string title, string message, string okButtonText, string accSuspiciousOKButton,
            string cancelButtonText, string accSuspiciousCancelButton, string commentsLabel, string accUserInputComments,
            string checkbox1text, string checkbox2text, string checkbox3text, string checkbox4text)
        {
            this.mainWindow.Title = title;
            this.mainWindow.SetValue(AutomationProperties.NameProperty, title);
            this.txtBlkMessage.Text = message;
            this.txtBlkMessage.SetValue(AutomationProperties.NameProperty, message);
            this.btnOk.Content = okButtonText;
            this.btnOk.SetValue(AutomationProperties.NameProperty, accSuspiciousOKButton);
            this.btnCancel.Content = cancelButtonText;
            this.btnCancel.SetValue(AutomationProperties.NameProperty, accSuspiciousCancelButton);
            
            // Whitespace-only label text counts as no label and hides both the label and the
            // input. The box is emptied in both branches, so no text survives a repeated SetText
            // call.
            if (!string.IsNullOrWhiteSpace(commentsLabel))
            {
                this.txtBlkInput.Text = string.Empty;
                this.txtBlkInput.MaxLength = COMMENTS_MAX_LENGTH;
                this.txtBlkCommentsLabel.Text = commentsLabel;
                this.txtBlkCommentsLabel.Visibility = Visibility.Visible;
                this.txtBlkInput.Visibility = Visibility.Visible;
                this.txtBlkInput.SetValue(AutomationProperties.NameProperty, accUserInputComments);
            }
            else
            {
                this.txtBlkCommentsLabel.Text = string.Empty;
                this.txtBlkInput.Text = string.Empty;
                this.txtBlkCommentsLabel.Visibility = Visibility.Collapsed;
                this.txtBlkInput.Visibility = Visibility.Collapsed;
            }

            SetUpCheckbox(checkbox1text, ckBox1);
            SetUpCheckbox(checkbox2text, ckBox2);
            SetUpCheckbox(checkbox3text, ckBox3);
            SetUpCheckbox(checkbox4text, ckBox4);
        }

        /// <summary>
        /// Expects the checkbox content to be a TextBlock; blank text collapses the checkbox so the
        /// OK handler skips it.
        /// </summary>
        private void SetUpCheckbox(string checkboxtext, CheckBox checkBox)
        {
            if (!string.IsNullOrWhiteSpace(checkboxtext))
            {
                (checkBox.Content as TextBlock).Text = checkboxtext;
                checkBox.Visibility = Visibility.Visible;
            }
            else
            {
                (checkBox.Content as TextBlock).Text = string.Empty;
                checkBox.Visibility = Visibility.Collapsed;
            }

        }

        public bool OkButtonClicked { get; internal set; }

        public string UserComments { get; internal set; }

        public bool Checkbox1Checked { get; internal set; }
        public bool Checkbox2Checked { get; internal set; }
        public bool Checkbox3Checked { get; internal set; }
        public bool Checkbox4Checked { get; internal set; }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            OkButtonClicked = true;

            // The label's visibility tells whether comments were requested; when hidden,
            // UserComments is left unset, which is null on a fresh dialog.
            if (txtBlkCommentsLabel.Visibility == Visibility.Visible)
            {
                UserComments = txtBlkInput.Text;
            }

            if (ckBox1.Visibility == Visibility.Visible)
            {
                // IsChecked is nullable for three-state checkboxes, and a null indeterminate state
                // is read as unchecked; hidden checkboxes leave their property false.
                Checkbox1Checked = ckBox1.IsChecked ?? false;
            }
            if (ckBox2.Visibility == Visibility.Visible)
            {
                Checkbox2Checked = ckBox2.IsChecked ?? false;
            }
            if (ckBox3.Visibility == Visibility.Visible)
            {
                Checkbox3Checked = ckBox3.IsChecked ?? false;
            }
            if (ckBox4.Visibility == Visibility.Visible)
            {
                Checkbox4Checked = ckBox4.IsChecked ?? false;
            }

            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtBlkInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // At 1000 or more characters the text is cut to its first 1000 and the key event is
            // marked handled; at exactly 1000 the cut leaves the text unchanged.
            if (txtBlkInput.Text.Length >= COMMENTS_MAX_LENGTH)
            {
                // prevent the user from entering more chars when the user hits the max
                txtBlkInput.Text = txtBlkInput.Text.Substring(0, COMMENTS_MAX_LENGTH);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Catches text that arrives without key presses, such as a paste, so a 1500-character
        /// paste is cut to its first 1000. If setting Text raises this event again, the length is
        /// then exactly 1000 and the text stays as is.
        /// </summary>
        private void txtBlkInput_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // when the user pastes text to the textbox, make a hard cut
            if (txtBlkInput.Text.Length >= COMMENTS_MAX_LENGTH)
            {
                // prevent the user from entering more chars when the user hits the max
                txtBlkInput.Text = txtBlkInput.Text.Substring(0, COMMENTS_MAX_LENGTH);
                e.Handled = true;
            }
        }
    }
}
