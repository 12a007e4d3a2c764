// Stand-in for Outlook as a program: starts the in-memory Outlook of stubs/Office at a version,
// loads an add-in into it, runs the Windows Forms message loop on the main thread, and reads what
// a user does from standard input, one command a line (type "help"). Output is line-based: each
// command ends with "ok <command>" or "error <command>: <message>"; things that happen on their
// own are "event ..." lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using Timer = System.Windows.Forms.Timer;

namespace OutlookHost
{
    /// <summary>
    /// A control of the active window as the user sees it.
    /// </summary>
    internal class WindowControl
    {
        public string Id;
        public string Type;
        public bool Visible;
        public bool Enabled;
        public bool? Pressed;
        public string Label;
        public string Extra;
        public Action Click;
        public Action<int> Choose;
    }

    internal class Program
    {
        private const string USAGE = "usage: OutlookHost <version: 11, or 14 and up> [add-in assembly] [--account pop3|exchange] [--user <name>] [--smtp <address>]";

        private const string HELP = @"new                      open a new mail in a compose window
to <addresses>           add To recipients (separated by ; or ,)
cc <addresses>           add Cc recipients
bcc <addresses>          add Bcc recipients
subject <text>           set the subject
body <text>              set the plain-text body (\n starts a new line)
attach <file>            attach a file
send                     send the mail of the active window
buttons                  the add-in's controls in the active window
click <id or label>      click a control
choose <id or label> <n> pick entry n (from 1) of a combo box
folders                  the folders and their item counts
list <folder>            the items of a folder
show <folder> <n>        item n of a folder in full
open <folder> <n>        open item n of a folder in a window
close                    close the active compose or read window
forms                    the open windows of the add-in: their texts, error icons, fields and buttons
fill <field> <text>      type text into a field of an open window (or pick a list entry or
                         a tab; True or False ticks a check box or option button)
press <button text>      press a button in an open window
quit                     close Outlook
help                     this list";

        private static readonly object OutputLock = new object();
        private OutlookApplication _application;
        private AddInLoader _addIn;
        private RibbonHost _ribbon;
        private Control _commandTarget;
        private string _dataFolder;
        private bool _quitting;

        [STAThread]
        private static int Main(string[] pArgs)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            int version;
            if (pArgs.Length < 1 || !int.TryParse(pArgs[0], out version) || version < 11 || version == 12 || version == 13)
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }
            string addInPath = null;
            var accountType = OlAccountType.olPop3;
            var user = Environment.UserName;
            var smtp = "user@example.com";
            for (var i = 1; i < pArgs.Length; i++)
            {
                switch (pArgs[i])
                {
                    case "--account":
                        accountType = pArgs[++i].Equals("exchange", StringComparison.OrdinalIgnoreCase) ? OlAccountType.olExchange : OlAccountType.olPop3;
                        break;
                    case "--user":
                        user = pArgs[++i];
                        break;
                    case "--smtp":
                        smtp = pArgs[++i];
                        break;
                    default:
                        addInPath = pArgs[i];
                        break;
                }
            }
            new Program().Run(version, addInPath, accountType, user, smtp);
            Environment.Exit(0);
            return 0;
        }

        private static void Out(string pLine)
        {
            lock (OutputLock)
            {
                Console.WriteLine(pLine);
            }
        }

        private void Run(int pVersion, string pAddInPath, OlAccountType pAccountType, string pUser, string pSmtp)
        {
            _dataFolder = Path.Combine(Path.GetTempPath(), "OutlookHost-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(_dataFolder);
            _commandTarget = new Control();
            _commandTarget.CreateControl();
            _application = new OutlookApplication(pVersion, pAccountType, pUser, pSmtp, _dataFolder);
            _application.Note += line => Out("event " + line);
            _application.Inspectors.NewInspector += Inspectors_NewInspector;
            var transport = new Timer { Interval = 500 };
            transport.Tick += delegate { _application.DeliverDueItems(); };
            transport.Start();

            if (pAddInPath != null)
            {
                LoadAddIn(pAddInPath);
            }
            Out(string.Format("ready outlook {0} account {1} {2}", _application.Version, _application.Account.AccountType, _application.Account.SmtpAddress));

            var reader = new Thread(ReadCommands) { IsBackground = true };
            reader.Start();
            System.Windows.Forms.Application.Run();
            try
            {
                Directory.Delete(_dataFolder, true);
            }
            catch (IOException)
            {
            }
        }

        private void LoadAddIn(string pAddInPath)
        {
            try
            {
                _addIn = new AddInLoader(_application, new TaskPaneList());
                _addIn.Load(pAddInPath);
                if (_addIn.Ribbon != null)
                {
                    _ribbon = new RibbonHost(_addIn.Ribbon, line => Out("event " + line));
                    _ribbon.Load("Microsoft.Outlook.Explorer");
                }
                _addIn.Start();
                Out("addin loaded " + _addIn.AddInTypeName);
            }
            catch (System.Exception e)
            {
                // As in Outlook, an add-in that fails to start is left out and Outlook goes on.
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Out(string.Format("addin error {0}: {1}", inner.GetType().FullName, inner.Message));
                Console.Error.WriteLine(inner);
            }
        }

        private void Inspectors_NewInspector(Inspector pInspector)
        {
            if (_ribbon != null)
            {
                _ribbon.Load(((InspectorWindow)pInspector).RibbonId);
            }
        }

        #region Commands

        private void ReadCommands()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var command = line;
                _commandTarget.BeginInvoke((MethodInvoker)(() => Execute(command)));
            }
            _commandTarget.BeginInvoke((MethodInvoker)(() => Execute("quit")));
        }

        private void Execute(string pLine)
        {
            var line = pLine.Trim();
            if (line.Length == 0 || _quitting)
            {
                return;
            }
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            try
            {
                Execute(verb, argument);
                Out("ok " + verb);
            }
            catch (System.Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Out(string.Format("error {0}: {1}", verb, inner.Message.Replace('\n', ' ')));
            }
        }

        private void Execute(string pVerb, string pArgument)
        {
            switch (pVerb)
            {
                case "help":
                    foreach (var helpLine in HELP.Split('\n'))
                    {
                        Out(helpLine.TrimEnd('\r'));
                    }
                    break;
                case "new":
                    ((Mail)_application.CreateItem(OlItemType.olMailItem)).Display(false);
                    break;
                case "to":
                    AddRecipients(pArgument, OlMailRecipientType.olTo);
                    break;
                case "cc":
                    AddRecipients(pArgument, OlMailRecipientType.olCC);
                    break;
                case "bcc":
                    AddRecipients(pArgument, OlMailRecipientType.olBCC);
                    break;
                case "subject":
                    CurrentMail().Subject = pArgument;
                    break;
                case "body":
                    CurrentMail().Body = pArgument.Replace("\\n", "\n");
                    break;
                case "attach":
                    CurrentMail().Attachments.Add(Path.GetFullPath(Unquote(pArgument)), OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                    break;
                case "send":
                    CurrentMail().Send();
                    break;
                case "buttons":
                    ListControls();
                    break;
                case "click":
                    Click(pArgument);
                    break;
                case "choose":
                    Choose(pArgument);
                    break;
                case "folders":
                    foreach (var folder in _application.Store.Folders)
                    {
                        Out(string.Format("folder items={0} name={1}", folder.Snapshot().Count, folder.Name));
                    }
                    break;
                case "list":
                    ListFolder(pArgument);
                    break;
                case "show":
                    ShowItem(pArgument);
                    break;
                case "open":
                    var mail = FolderItem(pArgument);
                    mail.Display(false);
                    Out("opened " + mail.Window.Caption);
                    break;
                case "close":
                    var inspector = (InspectorWindow)_application.ActiveInspector();
                    if (inspector == null)
                    {
                        throw new InvalidOperationException("no compose or read window is open");
                    }
                    inspector.CloseWindow();
                    break;
                case "forms":
                    ListForms();
                    break;
                case "fill":
                    Fill(pArgument);
                    break;
                case "press":
                    Press(Unquote(pArgument));
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    throw new InvalidOperationException("unknown command (type help)");
            }
        }

        private Mail CurrentMail()
        {
            var inspector = (InspectorWindow)_application.ActiveInspector();
            if (inspector == null)
            {
                throw new InvalidOperationException("no mail window is open (type new)");
            }
            return inspector.Mail;
        }

        private void AddRecipients(string pAddresses, OlMailRecipientType pType)
        {
            var recipients = CurrentMail().Recipients;
            foreach (var address in pAddresses.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                recipients.Add(address.Trim()).Type = (int)pType;
            }
        }

        private void Quit()
        {
            _quitting = true;
            _application.Exit();
            if (_addIn != null)
            {
                try
                {
                    _addIn.Shutdown();
                }
                catch (System.Exception e)
                {
                    Out(string.Format("event addin-shutdown-error {0}: {1}", e.GetType().FullName, e.Message));
                    Console.Error.WriteLine(e);
                }
            }
            Out("bye");
            System.Windows.Forms.Application.ExitThread();
        }

        #endregion

        #region Folders

        private MailFolder Folder(string pName)
        {
            var folder = _application.Store.FolderByName(Unquote(pName));
            if (folder == null)
            {
                throw new InvalidOperationException("no folder " + pName + " (type folders)");
            }
            return folder;
        }

        /// <summary>
        /// "&lt;folder&gt; &lt;n&gt;": item n (from 1) of the folder.
        /// </summary>
        private Mail FolderItem(string pArgument)
        {
            var space = pArgument.LastIndexOf(' ');
            int index;
            if (space < 0 || !int.TryParse(pArgument.Substring(space + 1), out index))
            {
                throw new InvalidOperationException("give a folder and an item number");
            }
            return (Mail)Folder(pArgument.Substring(0, space)).Items[index];
        }

        private void ListFolder(string pName)
        {
            var index = 0;
            foreach (var mail in Folder(pName).Snapshot())
            {
                index++;
                Out(string.Format("item {0} attachments={1} deferred={2} state={3} to={4} subject={5}",
                    index, mail.AttachmentList.Count, Deferred(mail), State(mail),
                    mail.AllRecipients().Replace(" ", string.Empty), mail.Subject));
            }
        }

        private void ShowItem(string pArgument)
        {
            var mail = FolderItem(pArgument);
            Out("entryid: " + mail.EntryID);
            Out("subject: " + mail.Subject);
            Out("to: " + mail.To);
            Out("cc: " + mail.CC);
            Out("bcc: " + mail.BCC);
            Out("state: " + State(mail));
            Out("deferred: " + Deferred(mail));
            Out("format: " + mail.BodyFormat);
            foreach (var bodyLine in mail.Body.Split('\n'))
            {
                Out("body: " + bodyLine.TrimEnd('\r'));
            }
            var index = 0;
            foreach (var attachment in mail.AttachmentList)
            {
                index++;
                Out(string.Format("attachment {0} size={1} blocked={2} name={3}", index, new FileInfo(attachment.StoredPath).Length,
                    attachment.BlockLevel != OlAttachmentBlockLevel.olAttachmentBlockLevelNone, attachment.DisplayName));
            }
            foreach (var property in mail.NamedProperties.Copy())
            {
                Out(string.Format("property {0} = {1}", property.Key, property.Value));
            }
        }

        private static string Deferred(Mail pMail)
        {
            return pMail.DeferredDeliveryTime.Year == 4501 ? "none" : pMail.DeferredDeliveryTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        private static string State(Mail pMail)
        {
            return pMail.Sent ? "sent" : pMail.Submitted ? "submitted" : "saved";
        }

        #endregion

        #region Controls

        private List<WindowControl> ActiveWindowControls(bool pPrint)
        {
            var window = _application.ActiveWindow();
            var inspector = window as InspectorWindow;
            var explorer = window as ExplorerWindow;
            if (window == null)
            {
                throw new InvalidOperationException("no window is open");
            }
            var ribbonId = inspector != null ? inspector.RibbonId : "Microsoft.Outlook.Explorer";
            if (pPrint)
            {
                Out(string.Format("window {0} caption={1}", inspector != null ? "inspector" : "explorer",
                    inspector != null ? inspector.Caption : explorer.Caption));
            }
            var controls = new List<WindowControl>();
            var commandBars = (CommandBarList)(inspector != null ? inspector.CommandBars : explorer.CommandBars);
            var barIndex = 0;
            foreach (var bar in commandBars.Bars)
            {
                barIndex++;
                if (!bar.BuiltIn)
                {
                    AddBarControls(bar.ControlList, "cb" + barIndex, bar.Visible, bar.Enabled, controls);
                }
            }
            if (_ribbon != null)
            {
                controls.AddRange(_ribbon.Controls(ribbonId, window));
                var ribbonUI = _ribbon.RibbonUI(ribbonId);
                if (pPrint && ribbonUI != null)
                {
                    Out(string.Format("ribbon id={0} invalidations={1} invalidated={2}", ribbonId, ribbonUI.InvalidationCount,
                        string.Join(",", ribbonUI.TakeInvalidated())));
                }
            }
            return controls;
        }

        private static void AddBarControls(ControlList pControls, string pPath, bool pVisible, bool pEnabled, List<WindowControl> pResult)
        {
            var index = 0;
            foreach (var control in pControls.Items.ToList())
            {
                index++;
                var path = pPath + "." + index;
                var windowControl = new WindowControl
                {
                    Id = string.IsNullOrEmpty(control.Tag) ? path : control.Tag,
                    Type = control.Kind,
                    Visible = pVisible && control.Visible,
                    Enabled = pEnabled && control.Enabled,
                    Label = control.Caption.Replace("&", string.Empty)
                };
                var button = control as ButtonControl;
                var comboBox = control as ComboBoxControl;
                var popup = control as PopupControl;
                if (button != null)
                {
                    windowControl.Click = button.Execute;
                }
                if (comboBox != null)
                {
                    windowControl.Extra = string.Format("index={0} entries={1}", comboBox.ListIndex, string.Join("|", comboBox.Entries).Replace(' ', '_'));
                    windowControl.Choose = comboBox.Choose;
                }
                pResult.Add(windowControl);
                if (popup != null)
                {
                    AddBarControls(popup.ControlList, path, windowControl.Visible, windowControl.Enabled, pResult);
                }
            }
        }

        private void ListControls()
        {
            foreach (var control in ActiveWindowControls(true))
            {
                Out(string.Format("control id={0} type={1} visible={2} enabled={3}{4}{5} label={6}",
                    control.Id, control.Type, control.Visible, control.Enabled,
                    control.Pressed.HasValue ? " pressed=" + control.Pressed.Value : string.Empty,
                    control.Extra != null ? " " + control.Extra : string.Empty,
                    control.Label));
            }
            if (_application.ActiveWindow() is ExplorerWindow && _addIn != null)
            {
                foreach (var pane in _addIn.TaskPanes.Panes)
                {
                    Out(string.Format("pane visible={0} label={1}", pane.Visible, pane.Title));
                }
            }
        }

        /// <summary>
        /// The visible, enabled control whose id or label (without accelerator marks) is pName.
        /// </summary>
        private WindowControl FindControl(string pName)
        {
            var name = Unquote(pName);
            var control = ActiveWindowControls(false).FirstOrDefault(c =>
                c.Id.Equals(name, StringComparison.OrdinalIgnoreCase) ||
                (c.Label ?? string.Empty).Replace("&", string.Empty).Equals(name.Replace("&", string.Empty), StringComparison.OrdinalIgnoreCase));
            if (control == null)
            {
                throw new InvalidOperationException("no control " + name + " in the active window (type buttons)");
            }
            if (!control.Visible || !control.Enabled)
            {
                throw new InvalidOperationException(string.Format("control {0} is {1}", control.Id, control.Visible ? "disabled" : "hidden"));
            }
            return control;
        }

        private void Click(string pName)
        {
            var control = FindControl(pName);
            if (control.Click == null)
            {
                throw new InvalidOperationException(string.Format("control {0} ({1}) has no action", control.Id, control.Type));
            }
            control.Click();
        }

        private void Choose(string pArgument)
        {
            var space = pArgument.LastIndexOf(' ');
            int index;
            if (space < 0 || !int.TryParse(pArgument.Substring(space + 1), out index))
            {
                throw new InvalidOperationException("give a combo box and an entry number");
            }
            var control = FindControl(pArgument.Substring(0, space));
            if (control.Choose == null)
            {
                throw new InvalidOperationException(string.Format("control {0} is not a combo box", control.Id));
            }
            control.Choose(index);
        }

        #endregion

        #region Forms

        private static List<T> Children<T>(System.Windows.Forms.Control pParent) where T : System.Windows.Forms.Control
        {
            var children = new List<T>();
            foreach (System.Windows.Forms.Control child in pParent.Controls)
            {
                if (child is T)
                {
                    children.Add((T)child);
                }
                children.AddRange(Children<T>(child));
            }
            return children;
        }

        private static List<Button> Buttons(System.Windows.Forms.Control pParent)
        {
            return Children<Button>(pParent);
        }

        /// <summary>
        /// The text boxes, number boxes, lists, check boxes, option buttons and tabs a user can
        /// type into, pick from, tick or select.
        /// </summary>
        private static List<System.Windows.Forms.Control> Fields(System.Windows.Forms.Control pParent)
        {
            return Children<System.Windows.Forms.Control>(pParent)
                .Where(c => (c is TextBox && !(c.Parent is UpDownBase)) || c is NumericUpDown || c is ComboBox ||
                            c is ListBox || c is CheckBox || c is RadioButton || c is TabControl).ToList();
        }

        /// <summary>
        /// What a window tells the user beside its fields: the error icons' texts (of the
        /// ErrorProviders the window holds) and a message box's text, which Mono draws itself.
        /// </summary>
        private static IEnumerable<string> Messages(Form pForm, int pIndex)
        {
            const BindingFlags fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var text = pForm.GetType().GetField("msgbox_text", fields);
            if (text != null)
            {
                yield return string.Format("text form={0} {1}", pIndex, ((string)text.GetValue(pForm)).Replace('\n', ' '));
            }
            foreach (var provider in pForm.GetType().GetFields(fields).Select(f => f.GetValue(pForm)).OfType<ErrorProvider>())
            {
                // Only the controls the provider already holds: Mono's GetError adds an icon to any other.
                var held = (System.Collections.Hashtable)typeof(ErrorProvider).GetField("controls", fields).GetValue(provider);
                foreach (var control in held.Keys.Cast<System.Windows.Forms.Control>().Where(c => provider.GetError(c).Length > 0))
                {
                    yield return string.Format("error form={0} name={1} text={2}", pIndex, control.Name, provider.GetError(control).Replace('\n', ' '));
                }
            }
        }

        private static string FieldValue(System.Windows.Forms.Control pField)
        {
            var textBox = pField as TextBox;
            var comboBox = pField as ComboBox;
            if (textBox != null && (textBox.PasswordChar != '\0' || textBox.UseSystemPasswordChar))
            {
                return new string('*', textBox.Text.Length);
            }
            if (comboBox != null)
            {
                return comboBox.Text + " entries=" + string.Join("|", comboBox.Items.Cast<object>().Select(comboBox.GetItemText));
            }
            if (pField is ListBox)
            {
                return string.Join("|", ((ListBox)pField).Items.Cast<object>().Select(((ListBox)pField).GetItemText));
            }
            if (pField is TabControl)
            {
                var tabs = ((TabControl)pField).TabPages.Cast<TabPage>();
                return ((TabControl)pField).SelectedTab.Text + " entries=" + string.Join("|", tabs.Select(t => t.Text));
            }
            if (pField is CheckBox || pField is RadioButton)
            {
                return (pField is CheckBox ? ((CheckBox)pField).Checked : ((RadioButton)pField).Checked) + " label=" + pField.Text.Replace("&", string.Empty);
            }
            return pField is NumericUpDown ? ((NumericUpDown)pField).Value.ToString() : pField.Text;
        }

        private void ListForms()
        {
            var index = 0;
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                index++;
                Out(string.Format("form {0} visible={1} modal={2} caption={3}", index, form.Visible, form.Modal, form.Text));
                foreach (var label in Children<Label>(form).Where(l => l.Visible && l.Text.Length > 0))
                {
                    Out(string.Format("text form={0} {1}", index, label.Text.Replace('\n', ' ')));
                }
                foreach (var message in Messages(form, index))
                {
                    Out(message);
                }
                foreach (var field in Fields(form).Where(f => f.Visible))
                {
                    Out(string.Format("field form={0} enabled={1} name={2} value={3}", index, field.Enabled, field.Name, FieldValue(field)));
                }
                foreach (var button in Buttons(form))
                {
                    Out(string.Format("button form={0} visible={1} enabled={2} label={3}", index, button.Visible, button.Enabled, button.Text.Replace("&", string.Empty)));
                }
            }
        }

        /// <summary>
        /// "&lt;field name&gt; &lt;text&gt;": types the text into the visible, enabled field of that
        /// name on the most recently opened window that has one; a list takes the entry of that text,
        /// tabs the tab of that text, a check box or option button True or False.
        /// </summary>
        private void Fill(string pArgument)
        {
            var space = pArgument.IndexOf(' ');
            var name = space < 0 ? pArgument : pArgument.Substring(0, space);
            var text = space < 0 ? string.Empty : Unquote(pArgument.Substring(space + 1));
            var field = System.Windows.Forms.Application.OpenForms.Cast<Form>().Reverse().SelectMany(f => Fields(f))
                .FirstOrDefault(f => f.Visible && f.Enabled && f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
            {
                throw new InvalidOperationException("no field " + name + " in an open window (type forms)");
            }
            var comboBox = field as ComboBox;
            if (comboBox != null)
            {
                var entry = comboBox.Items.Cast<object>().FirstOrDefault(i => comboBox.GetItemText(i).Equals(text, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    throw new InvalidOperationException("no entry " + text + " in " + field.Name);
                }
                comboBox.SelectedItem = entry;
            }
            else if (field is TabControl)
            {
                var tab = ((TabControl)field).TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text.Equals(text, StringComparison.OrdinalIgnoreCase));
                if (tab == null)
                {
                    throw new InvalidOperationException("no tab " + text + " in " + field.Name);
                }
                ((TabControl)field).SelectedTab = tab;
            }
            else if (field is CheckBox)
            {
                ((CheckBox)field).Checked = bool.Parse(text);
            }
            else if (field is RadioButton)
            {
                ((RadioButton)field).Checked = bool.Parse(text);
            }
            else
            {
                field.Text = text;
                if (field is UpDownBase)
                {
                    // A number box takes typed text in (within its range) when the user moves on.
                    typeof(UpDownBase).GetMethod("ValidateEditText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(field, null);
                }
            }
        }

        /// <summary>
        /// Presses the button with that text on the most recently opened window that has one.
        /// </summary>
        private void Press(string pText)
        {
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Reverse().ToList())
            {
                var button = Buttons(form).FirstOrDefault(b => b.Visible && b.Enabled &&
                    b.Text.Replace("&", string.Empty).Equals(pText.Replace("&", string.Empty), StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    // Posted, so that a modal window closing does not wait on this command.
                    _commandTarget.BeginInvoke((MethodInvoker)button.PerformClick);
                    return;
                }
            }
            throw new InvalidOperationException("no button " + pText + " in an open window (type forms)");
        }

        #endregion

        private static string Unquote(string pText)
        {
            var text = pText.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
