/*
 * Provides a developer form with two jobs: sending a batch of Outlook mail and choosing fake web
 * service outcomes. The constructor fills the format list and builds checkboxes from the result
 * and exception enums and from ServiceMethods' public methods. Send builds one mail per requested
 * count through SendMessage, using the text fields and the attachment list that Browse and Remove
 * maintain. Apply copies the ticked checkbox texts into the shared DeveloperToolSettings, where
 * the hook matches them against method and enum names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.MailExpressService;
using SharedAddin.Services;
using Exception = System.Exception;

namespace SharedAddin.GUI.Forms
{
    public partial class DeveloperTools : Form
    {
        #region Variables, Properties, Constructor, Destructor

        private const string COMBOBOX_EMAIL_FORMAT_DISPLAY_MEMBER = "Name";
        private const string COMBOBOX_EMAIL_FORMAT_VALUE_MEMBER = "Path";
        private const string LABEL_ATTACHMENTS_DISPLAY_MEMBER = "Name";
        private const string LABEL_ATTACHMENTS_VALUE_MEMBER = "Path";
        private const string COMMON_WEB_SERVICE_RETURN_TYPE = "SharedAddin.Services.ServiceResult";

        private readonly global::Microsoft.Office.Interop.Outlook.Application _application;
        private readonly DeveloperToolSettings _settings;

        public DeveloperTools()
        {
            // This must run first, because the controls configured below are created inside it.
            InitializeComponent();

            //Initial setting of controls
            lbAttachments.DisplayMember = LABEL_ATTACHMENTS_DISPLAY_MEMBER;
            lbAttachments.ValueMember = LABEL_ATTACHMENTS_VALUE_MEMBER;

            cmbEmailFormat.DisplayMember = COMBOBOX_EMAIL_FORMAT_DISPLAY_MEMBER;
            cmbEmailFormat.ValueMember = COMBOBOX_EMAIL_FORMAT_VALUE_MEMBER;
            cmbEmailFormat.Items.Add(new EmailFormat("HTML", OlBodyFormat.olFormatHTML));
            cmbEmailFormat.Items.Add(new EmailFormat("Rich-Text", OlBodyFormat.olFormatRichText));
            cmbEmailFormat.Items.Add(new EmailFormat("Plain-Text", OlBodyFormat.olFormatPlain));
            // Selecting index 0 makes HTML the default, so the combo holds a selection before Send
            // is first clicked.
            cmbEmailFormat.SelectedIndex = 0;

            _settings = DeveloperToolSettings.Instance;
            _application = Addin.Application;

            //Populate Web Service Result Checkboxes
            foreach (resultStatus status in Enum.GetValues(typeof(resultStatus)))
            {
                // OK is skipped because the injected results are meant to stand in for
                // non-success responses.
                if (status == resultStatus.OK)
                    continue;

                // The checkbox Text is the exact enum name. The hook parses it back with
                // Enum.IsDefined, so changing the text would stop the value from matching.
                var newCheckBox = new CheckBox()
                {
                    Name = "cb" + status,
                    Text = status.ToString(),
                    AutoSize = false,
                    Width = 130,
                };
                flowLayoutPanelWebServicesResults.Controls.Add(newCheckBox);
            }

            //Populate Web Service Exception Checkboxes
            foreach (SERVICE_RESULT result in Enum.GetValues(typeof(SERVICE_RESULT)))
            {
                // UPLOAD_EXCEPTION gets no checkbox, so it can never be selected for injection.
                if (result == SERVICE_RESULT.UPLOAD_EXCEPTION)
                    continue;

                var newCheckBox = new CheckBox
                {
                    Name = "cb" + result,
                    Text = result.ToString(),
                    AutoSize = false,
                    Width = 220,
                };

                flowLayoutPanelWebServiceExceptions.Controls.Add(newCheckBox);
            }

            //Populate Web Service Methods Checkboxes (Determine method name from ServiceMethods Class
            {
                // DeclaredOnly with Public and Instance yields only public instance methods
                // declared on ServiceMethods itself. Inherited members such as ToString are
                // excluded.
                var methodInfos = typeof(ServiceMethods).GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
                // The methods are sorted by name so the boxes appear alphabetically. Only methods
                // whose return type's full name matches ServiceResult get a box; void methods and
                // methods with other return types are skipped.
                Array.Sort(methodInfos, delegate (MethodInfo methodInfo1, MethodInfo methodInfo2) { return methodInfo1.Name.CompareTo(methodInfo2.Name); });
                foreach (var methodInfo in methodInfos)
                {
                    //Ignore methods that don't return ServiceResult
                    if (!methodInfo.ReturnType.FullName.Equals(COMMON_WEB_SERVICE_RETURN_TYPE))
                        continue;

                    // The box text is the bare method name, which RunTest compares with Contains
                    // against the name it is given.
                    var newCheckBox = new CheckBox
                    {
                        Name = "cb" + methodInfo.Name,
                        Text = methodInfo.Name,
                        AutoSize = false,
                        Width = 155,
                    };

                    flowLayoutPanelWebServiceMethods.Controls.Add(newCheckBox);
                }
            }
        }

        #endregion

        #region Event Handlers

        private void btnSend_Click(object sender, EventArgs e)
        {
            int sendCount;
            // If parsing fails, sendCount stays 0, so nothing is sent. A zero or negative count
            // also sends nothing.
            int.TryParse(tbEmailCount.Text, out sendCount);

            // The 'as' cast yields null for any item that is not an EmailFormat; SendMessage then
            // sends nothing.
            var emailFormat = cmbEmailFormat.Items[cmbEmailFormat.SelectedIndex] as EmailFormat;
            try
            {
                // The first exception ends the loop and shows the error. Messages already sent
                // before it are not undone.
                for (int i = 0; i < sendCount; i++)
                {
                    SendMessage(emailFormat, i);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error Sending Emails - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds and sends one mail. The subject gets the 1-based send index appended, so a
        /// subject of "Load" with a count of 2 gives "Load 1" and "Load 2".
        /// </summary>
        private void SendMessage(EmailFormat pEmailFormat, int pSendIndex)
        {
            using (var comMailItem = Entity.Email.CreateMailItem().WithComCleanup())
            {
                // If either the mail item or the format is null, the method returns without
                // sending or raising anything.
                if (comMailItem.Resource.MailItem != null && pEmailFormat != null)
                {
                    comMailItem.Resource.MailItem.BodyFormat = pEmailFormat.Format;
                    comMailItem.Resource.MailItem.Subject = string.Format("{0} {1}", tbSubject.Text, (pSendIndex + 1));

                    // Recipients are separated by semicolons and each piece is trimmed, so "a@x;
                    // b@y" adds two recipients.
                    string[] emailForwardPath = tbTo.Text.Split(';');
                    using (var comRecipients = comMailItem.Resource.MailItem.Recipients.WithComCleanup())
                    {
                        foreach (string path in emailForwardPath)
                        {
                            comRecipients.Resource.Add(path.Trim());
                        }
                    }

                    comMailItem.Resource.MailItem.Body = tbBody.Text;

                    using (var comAttachments = comMailItem.Resource.MailItem.Attachments.WithComCleanup())
                    {
                        // Every file in the list is attached to every message. olByValue attaches
                        // the file found at that path when the mail is built.
                        foreach (Attachment attachment in lbAttachments.Items)
                        {
                            comAttachments.Resource.Add(attachment.Path, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                        }
                    }

                    comMailItem.Resource.Send();
                }
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The designer turns on Multiselect, so FileNames may hold several paths. The same
            // file can be added more than once.
            DialogResult result = openFileDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                foreach (string pathName in openFileDialog1.FileNames)
                {
                    lbAttachments.Items.Add(new Attachment(Path.GetFileName(pathName), pathName));
                }
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Items are removed one selected item at a time until none is left. Removing items
            // while enumerating SelectedItems would change that collection mid-loop.
            while (lbAttachments.SelectedItems.Count > 0)
            {
                lbAttachments.Items.Remove(lbAttachments.SelectedItem);
            }
        }

        /// <summary>
        /// Each list is rebuilt from scratch and assigned, rather than edited in place. An empty
        /// selection stores an empty list, which counts the same as null.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            //Update Selected Methods
            var resultsList = new List<string>();
            // The casts hold because the constructor adds only CheckBox controls to these panels.
            foreach (CheckBox cb in flowLayoutPanelWebServiceMethods.Controls)
            {
                if (cb.Checked)
                    resultsList.Add(cb.Text);
            }

            _settings.SelectedWebServiceMethods = resultsList;

            //Update Selected Web Service Results
            var webServiceResults = new List<string>();
            foreach (CheckBox cb in flowLayoutPanelWebServicesResults.Controls)
            {
                if (cb.Checked)
                    webServiceResults.Add(cb.Text);
            }

            _settings.SelectedWebServiceResults = webServiceResults;

            //Update Selected Web Service Exceptions
            var webServiceExceptions = new List<string>();
            foreach (CheckBox cb in flowLayoutPanelWebServiceExceptions.Controls)
            {
                if (cb.Checked)
                    webServiceExceptions.Add(cb.Text);
            }

            _settings.SelectedWebServiceExceptions = webServiceExceptions;
        }

        #endregion

        /// <summary>
        /// Pairs the label shown in the combo with the Outlook body format that SendMessage
        /// applies.
        /// </summary>
        private class EmailFormat
        {
            public string Name { get; set; }
            public OlBodyFormat Format { get; set; }

            public EmailFormat(string pName, OlBodyFormat pFormat)
            {
                Name = pName;
                Format = pFormat;
            }
        }

        /// <summary>
        /// Name is what the list box shows; Path is the file that SendMessage attaches.
        /// </summary>
        private class Attachment
        {
            public string Name { get; set; }
            public string Path { get; set; }

            public Attachment(string pName, string pPath)
            {
                Name = pName;
                Path = pPath;
            }
        }
    }
}
