namespace PetReader_SW
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Text;

    using GarlaFen;

    /// <summary>
    /// Event args class
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusEventArgs"/> class.
        /// </summary>
        /// <param name="msg">The initial message</param>
        public StatusEventArgs(string msg)
        {
            Message = msg;
        }
    }

    /// <summary>
    /// Form the allows reader pogramming and testing
    /// </summary>
    public partial class frmReaderSettings : Form
    {
        /// <summary>
        /// Our reader
        /// </summary>
        private ReaderProtocol _reader;

        /// <summary>
        /// Defines if basic or advanced tabs are shown
        /// </summary>
        private bool _basic = true;

        /// <summary>
        /// If the form has loaded the reader data
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Our reader thread
        /// </summary>
        private Thread _readerThread = null;

        /// <summary>
        /// The Update instance
        /// </summary>
        private IReaderReprogram update;

        /// <summary>
        /// A list of config variables
        /// </summary>
        private List<ConfigVariable> _configList = new List<ConfigVariable>();

        /// <summary>
        /// A list of config UI elements
        /// </summary>
        private List<ConfigUI> _configControls = new List<ConfigUI>();

        /// <summary>
        /// Initializes a new instance of the <see cref="frmReaderSettings"/> class.
        /// </summary>
        public frmReaderSettings()
        {
            InitializeComponent();
            _reader = ReaderManager.Instance.ActiveDevice;
            ReaderManager.Instance.ActiveDeviceChange += InstanceActiveDeviceChange;
        }

        private void DisplayButtons(bool enable)
        {
            // This method only ever disables Apply.
            if (!enable) btnApplySettings.Enabled = false;
        }

        /// <summary>
        /// Reader Changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">The args</param>
        private void InstanceActiveDeviceChange(object sender, EventArgs e)
        {
            // The device change event may arrive on another thread. The reader is reloaded only
            // after Loaded has set _loaded, so changes before that are ignored.
            if (InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(InstanceActiveDeviceChange), new object[] { sender, e });
            }
            else if (_loaded) LoadReader();
        }

        /// <summary>
        /// Start loading reader data because the form has loaded
        /// </summary>
        public void Loaded()
        {
            LoadReader();
            // _loaded is set after LoadReader returns, while the configuration download may still
            // be running in the background.
            _loaded = true;
        }

        /// <summary>
        /// Start loading reader data
        /// </summary>
        private void LoadReader()
        {
            DisplayButtons(false);
            // The active device is read again here. With no device, nothing is loaded and Apply
            // stays disabled.
            _reader = ReaderManager.Instance.ActiveDevice;
            if (_reader == null) return;

            flowTasks.Controls.Clear();
            foreach (IReaderReprogram u in _reader.Updateables())
            {
                // The Tag carries the updateable item, which BtnUpdateClick reads back.
                var b = new Button { Text = u.Name + " Update", AutoSize = true, Margin = new Padding(10), Font = new Font(FontFamily.GenericSansSerif, 10f), Tag = u };
                b.Click += BtnUpdateClick;
                flowTasks.Controls.Add(b);
            }

            foreach(ReaderProtocol.Task t in _reader.ReaderTasks())
            {
                if (t is ReaderProtocol.ActionTask)
                {
                    // The Tag carries the task, which ActionClick reads back.
                    Button b = new Button
                    {
                        Text = t.Name,
                        AutoSize = true,
                        Margin = new Padding(10),
                        Font = new Font(FontFamily.GenericSansSerif, 10f),
                        Tag = t
                    };
                    b.Click += ActionClick;
                    flowTasks.Controls.Add(b);
                }
                else if (t is ReaderProtocol.OptionTask)
                {
                    // The checkbox starts from the option's current value, and its Tag carries the
                    // task.
                    var c = new CheckBox
                    {
                        Text = t.Name,
                        Checked = ((ReaderProtocol.OptionTask)t).Value,
                        AutoSize = true,
                        Margin = new Padding(10),
                        Font = new Font(FontFamily.GenericSansSerif, 10f),
                        Tag = t
                    };
                    c.CheckedChanged += OptionCheckedChanged;
                    flowTasks.Controls.Add(c);
                }
            }

            // Configuration is downloaded only for readers that implement IReaderConfig. The casts
            // in the save and layout code depend on this.
            if (_reader is IReaderConfig)
            {
                StartLoadReaderConfiguration();
            }
        }

        /// <summary>
        /// Unload the form
        /// </summary>
        /// <returns>True of False</returns>
        private bool Unload()
        {
            // Unloading is refused while the configuration download thread is still running.
            if (_readerThread != null && _readerThread.IsAlive) return false;
            _loaded = false;
            return true;
        }

        /// <summary>
        /// Start a task on the reader
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">The args</param>
        private void ActionClick(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                var b = (Button)sender;
                if (b.Tag is ReaderProtocol.ActionTask)
                {
                    var task = (ReaderProtocol.ActionTask)b.Tag;
                    _reader.TaskMessage -= ReaderTaskMessage;
                    _reader.TaskMessage += ReaderTaskMessage;
                    // The task runs on a background thread so the window stays responsive, and
                    // IsBackground lets the process exit without waiting for it.
                    var taskThread = new Thread(() => { task.DoTask(); TaskComplete(); });
                    taskThread.IsBackground = true;
                    taskThread.Start();
                }
            }
        }

        /// <summary>
        /// The reader task is updating us
        /// </summary>
        /// <param name="message">The message from reader</param>
        private void ReaderTaskMessage(string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate { ReaderTaskMessage(message); });
            }
        }

        /// <summary>
        /// The task has completed
        /// </summary>
        private void TaskComplete()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate { TaskComplete(); });
            }
        }

        /// <summary>
        /// An option got checked or unchecked
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Additional arguments</param>
        private void OptionCheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox)
            {
                var b = (CheckBox)sender;
                // The new value goes straight to the option task, with no Apply step.
                if (b.Tag is ReaderProtocol.OptionTask)
                {
                    ((ReaderProtocol.OptionTask)b.Tag).Value = b.Checked;
                }
            }
        }

        /// <summary>
        /// Reload all configuration from the reader
        /// </summary>
        private void StartLoadReaderConfiguration()
        {
            if (_reader == null) return;
            // Only one download runs at a time, and a request made while the thread is alive is
            // dropped.
            if (_readerThread != null && _readerThread.IsAlive) return;
            SetBusyState(true);
            DisplayButtons(false);
            _readerThread = new Thread(DownloadConfigThread);
            _readerThread.IsBackground = true;
            _readerThread.Start();
        }

        /// <summary>
        /// Enable and Disable forms because of an operation
        /// </summary>
        /// <param name="bBusy">Busy Status</param>
        private void SetBusyState(bool bBusy)
        {
            // Marquee style shows activity while the duration is unknown.
            if (bBusy)
            {
                progressBar.Style = ProgressBarStyle.Marquee;
                progressBar.MarqueeAnimationSpeed = 10;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Continuous;
            }
        }

        /// <summary>
        /// Entry point for our thread to download config
        /// </summary>
        private void DownloadConfigThread()
        {
            bool Success = false;
            string Message = null;
            // This runs on the background thread. The list is emptied first, and on failure it is
            // replaced with an empty one, so a failed read never leaves partial data.
            _configList.Clear();
            try
            {
                _configList.AddRange(((IReaderConfig)_reader).GetVariables());
                Success = true;
            }
            catch (Exception ex)
            {
                _configList = new List<ConfigVariable>();
                Message = "Download configuration failed." + Environment.NewLine + ex.Message;
            }

            // This is called from the background thread, and DownloadConfigComplete marshals
            // itself to the UI thread.
            DownloadConfigComplete(Success, Message);
        }

        /// <summary>
        /// When download config completes our download thread gets here
        /// </summary>
        /// <param name="success">If success or failure</param>
        /// <param name="message">message of the failure</param>
        private void DownloadConfigComplete(bool success, string message)
        {
            // A form closed while the download ran takes no results.
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke((Action)delegate { DownloadConfigComplete(success, message); });
                // The return makes the rest of the method run only on the UI thread.
                return;
            }

            SetBusyState(false);

            if (success)
            {
                if (_basic) LoadConfigBasic();
                // This does not enable Apply; only UiInputModified enables it, after an edit.
                DisplayButtons(true);
            }
            else
            {
                MessageBox.Show(this, message, "Config Read Error");
            }

            // Clearing the thread here, on the UI thread, lets later loads start and lets Unload
            // succeed.
            _readerThread = null;
        }

        /// <summary>
        /// Display the Basic Config Panel
        /// </summary>
        private void LoadConfigBasic()
        {
            int ControlY;

            // The control list is rebuilt on every load, so the apply handlers only see the
            // controls now on screen.
            _configControls.Clear();

            var groupBoxes = new Dictionary<string, GroupBox>();
            panelBasicConfig.Dock = DockStyle.Fill;
            GroupBox group = null;

            int x = 0;
            int y = 10;
            foreach (ConfigVariable variable in ((IReaderConfig)_reader).GetBasicVariables())
            {
                ConfigUI ui = new ConfigUI(variable);
                ui.InputModified += UiInputModified;
                _configControls.Add(ui);
                // Variables are grouped by their Group text, so variables with the same Group
                // share one box.
                if (groupBoxes.ContainsKey(variable.Group))
                {
                    group = groupBoxes[variable.Group];
                }
                else
                {
                    group = new GroupBox { Text = variable.Group, Height = 20 };
                    groupBoxes.Add(variable.Group, group);
                }

                // Each control is placed at the group's current height, which is just below the
                // previous control; the first control in a new group lands at 20, under the
                // caption.
                ControlY = group.Height;
                ui.InputControl.Location = new Point(10, ControlY);
                // Invoke blocks until the delegate has run, so ControlY already includes this
                // control's height plus 5 when it is copied into group.Height below. Example: a
                // new group (Height 20) takes a 23-pixel control at y 20 and grows to 48, and the
                // next control goes at 48.
                Invoke((MethodInvoker)delegate
                {
                    group.Controls.Add(ui.InputControl);
                    ControlY += ui.InputControl.Height + 5;
                });

                group.Height = ControlY;
                // x is the widest control across all groups, so every group box ends up the same
                // width.
                if (ui.InputControl.Width > x) x = ui.InputControl.Width;
            }

            panelBasicConfig.Controls.Clear();
            y = 10;
            // Groups are stacked 20 pixels apart, each widened to x + 20 and given 10 pixels of
            // bottom padding. Example: with x 200 and a group height of 76, the box is 220 by 86
            // at y 10, and the next box starts at y 116.
            foreach (GroupBox g in groupBoxes.Values)
            {
                panelBasicConfig.Controls.Add(g);
                g.Location = new Point(10, y);
                g.Width = x + 20;
                g.Height += 10;
                y += g.Height + 20;
            }
        }

        /// <summary>
        /// A setting has changed in the UI
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Additional arguments</param>
        private void UiInputModified(object sender, EventArgs e)
        {
            // Apply stays enabled while any control reports Modified.
            btnApplySettings.Enabled = _configControls.Where(x => x.Modified).Count() > 0;
        }

        /// <summary>
        /// Click the button to set the values in the reader from the UI controls
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void ButtApplyClick(object sender, EventArgs e)
        {
            var sb = new StringBuilder();
            int numchanged = 0;
            string sname;

            var newvals = new Dictionary<ConfigUI, string>();

            sb.Append(Resource_Labels.ConfigRS420_m_buttSaveConfig + Environment.NewLine + Environment.NewLine);

            foreach (ConfigUI ui in _configControls)
            {
                if (ui.Variable.ID == default(ConfigVariableID)) continue;
                var newVal = ((IVariableControl)ui.InputControl).Value;
                // String_Multi values are wrapped in double quotes before they are compared and
                // written.
                if (ui.Variable.Type == ConfigVariableType.String_Multi)
                {
                    newVal = "\"" + newVal + "\"";
                }

                if (((IVariableControl)ui.InputControl).Error)
                {
                    MessageBox.Show("There is an error at " + ui.Variable.Name + ".\r\nFix the errors and try again.", "Errors", MessageBoxButtons.OK);
                }
                else if (newVal.Trim() != ui.Variable.Value.Trim())
                {
                    sname = ui.Variable.Name;
                    newvals.Add(ui, newVal);
                    sb.Append(sname + " = " + newVal + Environment.NewLine);
                }
            }

            // Nothing is written unless the user answers Yes to the list of changed values.
            if (MessageBox.Show(this, sb.ToString(), Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            foreach (KeyValuePair<ConfigUI, string> g in newvals)
            {
                g.Key.Variable.Value = g.Value;
                if (((IReaderConfig)_reader).SetVariable(g.Key.Variable))
                {
                    g.Key.ResetModified();
                    numchanged++;
                }
            }

            if (numchanged > 0)
            {
                MessageBox.Show(this, Resource_Labels.ConfigRS420_m_update, Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                btnApplySettings.Enabled = false;
            }
        }

        /// <summary>
        /// Handler for the date time button
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">eventargs</param>
        private void ButtDateTimeClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Update the firmware
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">eventargs</param>
        private void BtnUpdateClick(object sender, EventArgs e)
        {
            if (!(sender is Button)) return;
            if (!(((Button)sender).Tag is IReaderReprogram)) return;
            update = (IReaderReprogram)((Button)sender).Tag;

            string ver = update.GetCurrentVersion();

            // Reprogramming starts only when Shift alone is held, because the comparison is exact,
            // and it is passed an empty string.
            if (ModifierKeys == Keys.Shift)
            {
                update.StartReprogram(string.Empty);
            }
        }

        /// <summary>
        /// If a reader settings form closes and we dont have a device anymore link back to the main window
        /// 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">eventargs</param>
        private void F_FormClosed(object sender, FormClosedEventArgs e)
        {
            // When the window closes with no active device, the last connection is reopened; the
            // closed form no longer follows the active device.
            ReaderManager.Instance.ActiveDeviceChange -= InstanceActiveDeviceChange;
            if (ReaderManager.Instance.ActiveDevice == null) ReaderManager.Instance.ReconnectLastConnection();
        }

        /// <summary>
        /// Cancel button
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Additional arguments</param>
        private void BtnCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// OK button
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Additional arguments</param>
        private void BtnOkClick(object sender, EventArgs e)
        {
            // Called on the UI thread, so all writes finish before Close runs.
            BtnApplySettingsClick(sender, e);
            Close();
        }

        private void FrmReaderSettingsLoad(object sender, EventArgs e)
        {
            LoadReader();
        }

        private void BtnApplySettingsClick(object sender, EventArgs e)
        {
            // The handler can also be called from another thread, and BeginInvoke re-runs it on
            // the UI thread. Unlike ButtApplyClick, it writes without asking for confirmation and
            // does not quote String_Multi values.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(BtnApplySettingsClick), sender, e);
            }
            else
            {
                var sb = new StringBuilder();
                int numchanged = 0;
                string sname;

                var newvals = new Dictionary<ConfigUI, string>();

                sb.Append(Resource_Labels.ConfigRS420_m_buttSaveConfig + Environment.NewLine + Environment.NewLine);

                foreach (ConfigUI ui in _configControls)
                {
                    // Variables with the default ID are never written.
                    if (ui.Variable.ID == default(ConfigVariableID)) continue;
                    var newVal = ((IVariableControl)ui.InputControl).Value;

                    // A control in error only produces a message, and the loop carries on. Other
                    // changed values are still written.
                    if (((IVariableControl)ui.InputControl).Error)
                    {
                        MessageBox.Show("There is an error at " + ui.Variable.Name + ".\r\nFix the errors and try again.", "Errors", MessageBoxButtons.OK);
                    }
                    else if (newVal.Trim() != ui.Variable.Value.Trim())
                    {
                        // Reached only when the trimmed values differ, so edits that only change
                        // leading or trailing whitespace are never written.
                        sname = ui.Variable.Name;
                        newvals.Add(ui, newVal);
                        sb.Append(sname + " = " + newVal + Environment.NewLine);
                    }
                }

                // The bar may still be in marquee style from a load, so it is switched to
                // continuous to show step counts.
                progressBar.Style = ProgressBarStyle.Continuous;
                // Maximum is the number of changed values, and one step is taken before any write.
                // Example: with 3 changes the bar shows 1 of 3 before the first write, and the
                // guard below stops it at 3. With no changes, Maximum is 0 and the bar stays
                // empty.
                progressBar.Maximum = newvals.Count;
                progressBar.Value = 0;
                progressBar.Step = 1;
                progressBar.PerformStep();

                foreach (KeyValuePair<ConfigUI, string> g in newvals)
                {
                    // The new value is stored on the variable before SetVariable. If the write
                    // returns false, the variable keeps the new value and the control stays
                    // modified.
                    g.Key.Variable.Value = g.Value;
                    if (((IReaderConfig)_reader).SetVariable(g.Key.Variable))
                    {
                        g.Key.ResetModified();
                        numchanged++;
                        if (progressBar.Value < progressBar.Maximum)
                            progressBar.PerformStep();
                    }
                }

                // The success message and disabling Apply happen only if at least one write
                // succeeded.
                if (numchanged > 0)
                {
                    MessageBox.Show(this, Resource_Labels.MessageBoxConfigUpdated_text, Resource_Labels.MessageBoxConfigUpdated_title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    btnApplySettings.Enabled = false;
                }

                // The bar is emptied once all writes have been tried, whether or not they
                // succeeded.
                progressBar.Value = 0;
            }
        }

        private void BtnDefaultsClick(object sender, EventArgs e)
        {
            if (MessageBox.Show(
                Resource_Labels.MessageBoxLoadDefaults_text,
                Resource_Labels.MessageBoxLoadDefaults_title,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question
           ) == DialogResult.OK)
            {
                // Factory defaults are applied only to IReaderConfig readers, but the reader is
                // reloaded either way.
                if (_reader is IReaderConfig)
                {
                    ((IReaderConfig)_reader).ApplyFormat(PredefinedConfigs.FactoryDefaults());
                }

                LoadReader();
            }
        }
    }
}
