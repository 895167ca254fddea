/*
 * Settings dialog for the active reader. Loading rebuilds a row of buttons and check boxes from
 * the reader's updateables and tasks. For configurable readers it then downloads the configuration
 * on a background thread and, back on the UI thread, lays out one input per basic variable in
 * group boxes. Apply writes every changed, error-free value through SetVariable. While loaded, the
 * form reloads whenever the active device changes, and events from worker threads are marshalled
 * with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using GarlaFen;

namespace PetReader_SW
{
	public partial class frmReaderSettings : Form
	{
		ReaderProtocol reader;
		const int maxColItems = 15;

		IReaderReprogram update;
		bool Basic = true;

		/// <summary>
		/// Set by Loaded and cleared by Unload; active device changes reload the form only while it
		/// is set.
		/// </summary>
		bool loaded = false;

		/// <summary>
		/// Configuration download thread. While it is alive, new downloads are refused, Unload
		/// returns false and closing waits.
		/// </summary>
		Thread reader_thread = null;

		private List<ConfigVariable> config_list = new List<ConfigVariable>();

		/// <summary>
		/// One ConfigUI per basic variable shown. Applying and the Apply button's enabled state are
		/// both driven from this list.
		/// </summary>
		List<ConfigUI> config_controls = new List<ConfigUI>();

		public frmReaderSettings()
		{
			InitializeComponent();


			reader = ReaderManager.Instance.ActiveDevice;
			ReaderManager.Instance.ActiveDeviceChange += Instance_ActiveDeviceChange;
		}

		/// <summary>
		/// Only disables: passing true leaves the Apply button as it is, and ui_InputModified is
		/// what turns it on again.
		/// </summary>
		private void display_buttons(bool enable)
		{
			if (!enable)
				btnApplySettings.Enabled = false;
			
		}

		/// <summary>
		/// ReaderManager raises this on its connection threads, so the call re-posts itself to the
		/// UI thread before reloading.
		/// </summary>
		void Instance_ActiveDeviceChange(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(Instance_ActiveDeviceChange), sender, e);
				return;
			}
			else if (loaded)
				load_reader();
		}

		public void Loaded()
		{
			load_reader();
			loaded = true;
		}

		void load_reader()
		{
			display_buttons(false);

			reader = ReaderManager.Instance.ActiveDevice;

			if (reader == null) return;

			// Controls are rebuilt from scratch, and each carries its update or task object in Tag
			// for the click handlers. A task that is neither an action nor an option task gets no
			// control.
			flowTasks.Controls.Clear();
			foreach (var u in reader.Updateables())
			{
				Button b = new Button() { Text = u.Name + " Update", AutoSize = true, Margin = new System.Windows.Forms.Padding(10), Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10), Tag = u };
				b.Click += btnUpdate_Click;
				flowTasks.Controls.Add(b);
			}

			foreach (var task in reader.ReaderTasks())
			{
				if (task is ReaderProtocol.ActionTask)
				{
					Button b = new Button() { Text = task.Name, AutoSize = true, Margin = new System.Windows.Forms.Padding(10), Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10), Tag = task };
					b.Click += action_Click;
					flowTasks.Controls.Add(b);
				}
				else if (task is ReaderProtocol.OptionTask)
				{
					CheckBox c = new CheckBox() { Text = task.Name, Checked = ((ReaderProtocol.OptionTask)task).Value, AutoSize = true, Margin = new System.Windows.Forms.Padding(10), Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10), Tag = task };
					c.CheckedChanged += option_CheckedChanged;
					flowTasks.Controls.Add(c);
				}
			}

			if (reader is IReaderConfig)
			{
			

				StartLoadReaderConfiguration();
			}


		}


		public bool Unload()
		{
			if ((reader_thread != null) && reader_thread.IsAlive) return false;

			loaded = false;
			return true;
		}

		/// <summary>
		/// Runs the tagged action task on a background thread so the dialog stays responsive;
		/// task_complete then posts back to the UI thread.
		/// </summary>
		void action_Click(object sender, EventArgs e)
		{
			if (sender is Button)
			{
				var b = (Button)sender;

				if (b.Tag is ReaderProtocol.ActionTask)
				{
					ReaderProtocol.ActionTask task = (ReaderProtocol.ActionTask)b.Tag;

					// Removing before adding keeps exactly one subscription however often tasks
					// are started.
					reader.TaskMessage -= reader_TaskMessage;
					reader.TaskMessage += reader_TaskMessage;

					Thread t = new Thread(
						delegate()
						{
							task.DoTask();
							task_complete();
						});
					t.IsBackground = true;
					t.Start();
				}
			}
		}

		void reader_TaskMessage(string message)
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate() { reader_TaskMessage(message); });
				return;
			}
		}

		void task_complete()
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)task_complete);
				return;
			}
		}


		/// <summary>
		/// The check box state is written straight to the task's Value, with no confirmation or
		/// apply step.
		/// </summary>
		void option_CheckedChanged(object sender, EventArgs e)
		{
			if (sender is CheckBox)
			{
				var b = (CheckBox)sender;

				if (b.Tag is ReaderProtocol.OptionTask)
				{
					((ReaderProtocol.OptionTask)b.Tag).Value = b.Checked;
				}
			}
		}

		/// <summary>
		/// Does nothing without a reader or while a download is running, so repeated reloads never
		/// start two downloads.
		/// </summary>
		void StartLoadReaderConfiguration()
		{
			if (reader == null)
				return;

			if ((reader_thread != null) && reader_thread.IsAlive) return;
			SetBusyState(true);

			display_buttons(false);

			reader_thread = new Thread(download_config_thread);
			reader_thread.IsBackground = true;
			reader_thread.Start();
		}

		private void SetBusyState(bool bBusy)
		{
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
		/// Runs on reader_thread. On any exception the list is emptied so no partial configuration
		/// remains, and the message goes to download_config_complete.
		/// </summary>
		void download_config_thread()
		{
			bool success;
			string message = null;

			success = false;
			config_list.Clear();
			try
			{
				config_list.AddRange(((IReaderConfig)reader).GetVariables());
				success = true;
			}
			catch (Exception e)
			{
				config_list.Clear();
				message = "Download configuration failed." + Environment.NewLine + e.Message;
			}

			download_config_complete(success, message);
		}

		/// <summary>
		/// Re-posts itself to the UI thread, then ends the busy marquee and either lays out the
		/// basic variables or shows the error.
		/// </summary>
		void download_config_complete(bool success, string message)
		{
			if (InvokeRequired)
			{
				BeginInvoke((Action)delegate() { download_config_complete(success, message); });
				return;
			}
			SetBusyState(false);
			if (success)
			{
				if (Basic)
					LoadConfigBasic();
				display_buttons(true);
			}
			else
			{
				MessageBox.Show(this, message, "Config Read Error");
			}
			// Cleared last, so later loads and Unload see the download as finished only after the
			// results are shown; a newer download that is already running keeps its thread.
			if (!reader_thread.IsAlive) reader_thread = null;
		}

		/// <summary>
		/// Fetches the basic variables from the reader again rather than using config_list. A group
		/// box starts 20 px high, and each input goes at x 10, y = current height, after which the
		/// height grows by the input's height plus 5; inputs 23 px high therefore sit at y 20 and
		/// 48. Boxes are then stacked from y 10, each made 10 px taller and spaced 20 apart, so a
		/// 48 px box becomes 58 and the next starts at 88.
		/// </summary>
		void LoadConfigBasic()
        {
			config_controls.Clear();

			Dictionary<string, GroupBox> dGroupBoxes = new Dictionary<string, GroupBox>();

			panelBasicConfig.Dock = DockStyle.Fill;


			GroupBox group = null;
			int ControlX = 10;


			int ControlY, y, maxWidth = 0;
			foreach (var variable in ((IReaderConfig)reader).GetBasicVariables())
            {
				ConfigUI ui = new ConfigUI(variable);
				ui.InputModified += ui_InputModified;
				config_controls.Add(ui);

				if (dGroupBoxes.ContainsKey(variable.Group))
				{
					group = dGroupBoxes[variable.Group];
				}
				else
				{
					group = new GroupBox() { Text = variable.Group, Height = 20 };
					dGroupBoxes.Add(variable.Group, group);
				}

				ControlY = group.Height;

				ui.InputControl.Location = new Point(ControlX, ControlY);

				// Already on the UI thread here, so Invoke runs synchronously and ControlY is
				// updated before group.Height reads it.
				this.Invoke((MethodInvoker)delegate () {
					group.Controls.Add(ui.InputControl);
					ControlY += ui.InputControl.Height + 5;
				});


				group.Height = ControlY;

				// maxWidth tracks the widest control, and every group is given that width plus 20 px.
				if (ui.InputControl.Width > maxWidth)
					maxWidth = ui.InputControl.Width;
			}

			panelBasicConfig.Controls.Clear();

			y = 10;

			foreach (var g in dGroupBoxes.Values)
			{

				panelBasicConfig.Controls.Add(g);
				
				g.Location = new Point(10, y);
				g.Width = maxWidth + 20;
				g.Height += 10;
				y += g.Height + 20;

			}



		}


		void ui_InputModified(object sender, EventArgs e)
		{
			btnApplySettings.Enabled = config_controls.Where(x => x.Modified).Count() > 0;
		}

		/// <summary>
		/// Like btnApplySettings_Click, but string values are wrapped in double quotes before
		/// comparing, and the list of changes must be confirmed with Yes before anything is
		/// written.
		/// </summary>
		void m_buttApply_Click(object sender, EventArgs e)
		{
			StringBuilder formatModified = new StringBuilder();
			int modified_count = 0;
			Dictionary<ConfigUI, string> to_be_updated = new Dictionary<ConfigUI, string>();

			formatModified.Append(Resource_Labels.ConfigRS420_m_buttSaveConfig + Environment.NewLine + Environment.NewLine);

			foreach (var f in config_controls)
			{
				if (f.Variable.ID == ConfigVariableID.UserPreserver)
				{
					continue;
				}

				string value = ((IVariableControl)f.InputControl).Value;

				if (f.Variable.Type == ConfigVariableType.String)
				{
					value = "\"" + value + "\"";
				}


				// An input with an error shows a message and is skipped, while the other inputs
				// are still collected.
				if (((IVariableControl)f.InputControl).Error)
				{
					MessageBox.Show("There is an error at " + f.Variable.Name + ".\r\nFix the errors and try again.", "Errors", MessageBoxButtons.OK);
					continue;
				}

				if (value.Trim() != f.Variable.Value.Trim())
				{
					to_be_updated.Add(f, value);
					formatModified.Append(f.Variable.Name + " = " + value + Environment.NewLine);

				}
			}


			if (MessageBox.Show(this, formatModified.ToString(), Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            foreach (var kp in to_be_updated)
            {
				// Value is assigned before the write, so after a failed SetVariable the variable
				// holds the new value while its input stays modified.
				kp.Key.Variable.Value = kp.Value;

				if (((IReaderConfig)reader).SetVariable(kp.Key.Variable))
				{
					kp.Key.ResetModified();
					modified_count++;
				}
            }

			if (modified_count > 0)
			{
				MessageBox.Show(this, Resource_Labels.ConfigRS420_m_update, Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				btnApplySettings.Enabled = false;
			}
		}

		
		private void m_buttDateTime_Click_1(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Always reads the current version. Reprogramming starts only when Shift alone is held,
		/// because the test is equality with Keys.Shift.
		/// </summary>
		void btnUpdate_Click(object sender, EventArgs e)
		{
			if (!(sender is Button)) return;
			if (!(((Button)sender).Tag is IReaderReprogram)) return;

			update = (IReaderReprogram)((Button)sender).Tag;

			update.GetCurrentVersion();

			if (Control.ModifierKeys == Keys.Shift)
			{

				update.StartReprogram("");

			}
		}

	

	

		private void f_FormClosed(object sender, FormClosedEventArgs e)
		{
			// If no reader remains once the dialog closes, the last successful connection is
			// retried; the closed form no longer follows the active device.
			ReaderManager.Instance.ActiveDeviceChange -= Instance_ActiveDeviceChange;
			if (ReaderManager.Instance.ActiveDevice == null)
				ReaderManager.Instance.ReconnectLastConnection();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Applies first, so the update message appears before the dialog closes.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			btnApplySettings_Click(sender, e);
			Close();
		}

		private void frmReaderSettings_Load(object sender, EventArgs e)
		{
			load_reader();
		}
		/// <summary>
		/// Skips UserPreserver variables and inputs with errors, collects each value whose trimmed
		/// text differs from the variable's, and writes them one by one with no confirmation.
		/// </summary>
		private void btnApplySettings_Click(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new EventHandler(btnApplySettings_Click), sender, e);
				return;
			}

			StringBuilder formatModified = new StringBuilder();
			int modified_count = 0;
			Dictionary<ConfigUI, string> to_be_updated = new Dictionary<ConfigUI, string>();

			formatModified.Append(Resource_Labels.ConfigRS420_m_buttSaveConfig + Environment.NewLine + Environment.NewLine);

			foreach (var f in config_controls)
			{
				if (f.Variable.ID == ConfigVariableID.UserPreserver)
				{
					continue;
				}

				string value = ((IVariableControl)f.InputControl).Value;


				if (((IVariableControl)f.InputControl).Error)
				{
					MessageBox.Show("There is an error at " + f.Variable.Name + ".\r\nFix the errors and try again.", "Errors", MessageBoxButtons.OK);
					continue;
				}

				if (value.Trim() != f.Variable.Value.Trim())
				{
					to_be_updated.Add(f, value);
					formatModified.Append(f.Variable.Name + " = " + value + Environment.NewLine);

				}
			}

			// The bar is stepped once before any write. With three changes it shows 1 of 3 and
			// reaches 3 after the second success; the third success is not stepped past Maximum.
			// With no changes, Maximum is 0 and the step stays at 0.
			progressBar.Style = ProgressBarStyle.Continuous;
			progressBar.Maximum = to_be_updated.Count;
			progressBar.Value = 0;
			progressBar.Step = 1;
			progressBar.PerformStep();

			foreach (var kp in to_be_updated)
			{
				kp.Key.Variable.Value = kp.Value;

				if (((IReaderConfig)reader).SetVariable(kp.Key.Variable))
				{
					kp.Key.ResetModified();
					modified_count++;
					if (progressBar.Value < progressBar.Maximum)
						progressBar.PerformStep();
				}
			}
			

			if (modified_count > 0)
			{
				MessageBox.Show(this,
					Resource_Labels.MessageBoxConfigUpdated_text,
					Resource_Labels.MessageBoxConfigUpdated_title,
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				btnApplySettings.Enabled = false;
			}

			progressBar.Value = 0;
		}

		/// <summary>
		/// Defaults are applied only to configurable readers, but the form is reloaded in either
		/// case, which downloads the configuration again.
		/// </summary>
		private void btnDefaults_Click(object sender, EventArgs e)
		{
			var result = MessageBox.Show(
				Resource_Labels.MessageBoxLoadDefaults_text,
				Resource_Labels.MessageBoxLoadDefaults_title,
				MessageBoxButtons.OKCancel,
				MessageBoxIcon.Question);

			if (result == DialogResult.OK)
			{
				if (reader is IReaderConfig)
				{
					((IReaderConfig)reader).ApplyFormat(PredefinedConfigs.FactoryDefaults());
				}

				load_reader();
			}
		}

		/// <summary>
		/// Spins on the UI thread until the download ends. If no download ever started,
		/// reader_thread is null, the access throws, and the empty catch lets closing continue.
		/// </summary>
		private void frmReaderSettings_FormClosing(object sender, FormClosingEventArgs e)
		{
			//if config download thread is alive, wait on closure until it is finished.
			try
			{
				while (reader_thread.IsAlive)
				{

				}
			}
			catch { }
		}
	}
}
