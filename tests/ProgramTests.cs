/*
 * Drives the application layer: the ReaderManager connection test with its message and result
 * events, the UI-thread exception handler, language choice for connection messages, the settings
 * form applying a changed value, and ConfigUI's flags for changed and invalid input. Message boxes
 * and other pop-up forms are closed by a WinForms timer, so no test waits on a user. ReaderManager
 * is a shared instance, so tests remove the active device when they finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarlaFen;
using PetReader_SW;
using Xunit;

namespace Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// Subscribes to the manager's events, runs one connection test and returns the messages
		/// raised. In async mode it waits up to 10 seconds for ConnectionResult; the synchronous
		/// path collects only what is raised before TestNewConnection returns. The handlers are
		/// removed afterwards so later calls do not add to this list.
		/// </summary>
		static List<string> connect(ReaderConnection link, bool async = false)
		{
			List<string> messages = new List<string>();
			ManualResetEvent done = new ManualResetEvent(false);
			StatusEventHandler message = (s, e) => messages.Add(e.Message);
			ResultEventHandler result = (s, e) => done.Set();
			ReaderManager.Instance.ConnectionMessage += message;
			ReaderManager.Instance.ConnectionResult += result;
			if (async) ReaderManager.Instance.TestNewConnectionAsync(link);
			else ReaderManager.Instance.TestNewConnection(link);
			if (async) Assert.True(done.WaitOne(10000));
			ReaderManager.Instance.ConnectionMessage -= message;
			ReaderManager.Instance.ConnectionResult -= result;
			return messages;
		}

		/// <summary>
		/// Runs show while a timer closes each message box it opens, and gives the boxes' texts.
		/// </summary>
		internal static List<string> message_boxes(Action show)
		{
			List<string> texts = new List<string>();
			// The box text comes from the private msgbox_text field of MessageBox's non-public
			// nested MessageBoxForm type, found by reflection.
			FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 })
			{
				// The tick runs on the UI message loop, which keeps turning while a modal box is
				// open, so recording and closing each box lets show() return.
				closer.Tick += (s, e) =>
				{
					foreach (Form m in Application.OpenForms.Cast<Form>().Where(m => text.DeclaringType.IsInstanceOfType(m)).ToArray())
					{
						texts.Add((string)text.GetValue(m));
						m.Close();
					}
				};
				closer.Start();
				show();
			}
			return texts;
		}

		[Fact]
		public void UiThreadExceptionIsTracedAndShown()
		{
			StringWriter trace = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(trace);
			Trace.Listeners.Add(listener);
			// Program.Application_ThreadException is private and static, so it is found by
			// reflection and invoked with a null sender.
			MethodInfo handler = typeof(frmMain).Assembly.GetType("PetReader_SW.Program").GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static);
			try
			{
				// Exactly one box is expected, showing only the exception message, while the trace
				// gets the type name as well.
				Assert.Equal(new[] { "Port lost" }, message_boxes(() => handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("Port lost")) })));
				Assert.Contains("InvalidOperationException: Port lost", trace.ToString());
			}
			finally
			{
				// The listener is removed so later tests do not write into this writer.
				Trace.Listeners.Remove(listener);
			}
		}

		[Fact]
		public void ConnectionGivesActiveReaderOrReportsWhyNot()
		{
			using (SimulatedReader sim = new SimulatedReader())
			{
				// A successful connection raises the RetrievingConfiguration message and leaves an
				// LPR as the active device.
				Assert.Contains(Resource_Labels.RetrievingConfiguration, connect(new ReaderCom(sim.Port, 9600)));
				ValbelioLpr reader = Assert.IsType<ValbelioLpr>(ReaderManager.Instance.ActiveDevice);
				Assert.Equal("10012345", reader.DeviceID);
				ReaderManager.Instance.RemoveDevice();
				Assert.Null(ReaderManager.Instance.ActiveDevice);

				// COM99 does not exist, so the last message is ConnectionBusy.
				Assert.Equal(Resource_Labels.ConnectionBusy, connect(new ReaderCom("COM99", 9600)).Last());
				// With the simulated device disposed, socat still keeps the pty open but nothing
				// answers, so the last message is ConnectionNoReader and no device becomes active.
				sim.Device.Dispose();
				Assert.Equal(Resource_Labels.ConnectionNoReader, connect(new ReaderCom(sim.Port, 9600)).Last());
				Assert.Null(ReaderManager.Instance.ActiveDevice);
			}
		}

		[Fact]
		public void LanguageIsSetAndUsedForConnectionMessages()
		{
			// Each pair is "argument:expected": case is ignored, and "de" and the empty code both
			// fall back to "en".
			foreach (var code in new[] { "ES:es", "pt:pt", "Fr:fr", "en:en", "de:en", ":en" })
			{
				LangManager.SetLang(code.Split(':')[0]);
				Assert.Equal(code.Split(':')[1], LangManager.GetLang());
			}
			LangManager.SetLang("es");
			try
			{
				// The settings form's resources give its controls sizes but no locations.
				using (frmReaderSettings f = new frmReaderSettings())
					LangManager.ApplyCulture(f);
				using (SimulatedReader sim = new SimulatedReader())
				{
					// The async path must use the Spanish labels too, both for success and for a
					// port that cannot be opened.
					Assert.Contains("Obteniendo la configuración...", connect(new ReaderCom(sim.Port, 9600), true));
					Assert.Contains("El puerto está ocupado o no se puede abrir.", connect(new ReaderCom("COM99", 9600), true));
				}
			}
			finally
			{
				// The device is removed and English restored even on failure, since other tests
				// expect English labels and no active device.
				ReaderManager.Instance.RemoveDevice();
				LangManager.SetLang("en");
			}
		}

		[Fact]
		public void SettingsFormAppliesChangedValue()
		{
			using (SimulatedReader sim = new SimulatedReader())
			{
				connect(new ReaderCom(sim.Port, 9600));
				using (frmReaderSettings f = new frmReaderSettings())
				using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 })
				{
					// Every form other than the settings form, such as a box shown by Apply, is
					// closed on each tick; the timer starts just before the click.
					closer.Tick += (s, e) => { foreach (Form m in Application.OpenForms.Cast<Form>().Where(m => m != f).ToArray()) m.Close(); };
					f.Show();
					Control[] box;
					DateTime end = DateTime.Now.AddSeconds(10);
					while ((box = f.Controls.Find("4", true)).Length == 0 && DateTime.Now < end) Application.DoEvents();
					((IVariableControl)box[0]).Value = "20";
					closer.Start();
					((Button)f.Controls.Find("btnApplySettings", true)[0]).PerformClick();
					f.Close();
				}
				string value;
				// The applied value is read straight from the device, not from the form.
				Assert.True(((ValbelioLpr)ReaderManager.Instance.ActiveDevice).GetVariable(4, out value));
				Assert.Equal("20", value);
				ReaderManager.Instance.RemoveDevice();
			}
		}

		/// <summary>
		/// Rows: type, min, max, initial, changed, equal and invalid values. The type-10 initial
		/// value is quoted while its equal value is not, so the quotes are stripped; "LPR-00001"
		/// has 9 characters against a maximum of 8, and 4294967296 is one over the type-4 maximum.
		/// </summary>
		[Theory]
		[InlineData(1, 0, 1, "1", "0", "1", "")]
		[InlineData(3, 0, 60, "10", "20", "10", "61")]
		[InlineData(6, 1, 4, "0A0B", "0A0C", "0A0B", "0G")]
		[InlineData(7, 1, 2, "2 (On)", "1 (Off)", "2 (On)", "3 (Max)")]
		[InlineData(10, 0, 8, "\"LPR-0001\"", "Barn", "LPR-0001", "LPR-00001")]
		[InlineData(11, 6, 6, "0011AABBCCDD", "0011AABBCCDE", "0011AABBCCDD", "0011AABBCCZZ")]
		[InlineData(4, 0, 4294967295, "3000000000", "3000000001", "3000000000", "4294967296")]
		public void ConfigUIFlagsChangedAndBadInput(int type, long min, long max, string value, string changed, string same, string bad)
		{
			// The variable is built from a tab-joined line of 1, "A", the row's type, min and max,
			// "N", and the initial value.
			DorlaviaConfigVariable variable = new DorlaviaConfigVariable(string.Join("\t", 1, "A", type, min, max, "N", value));
			variable.AddOption(1, "Off");
			variable.AddOption(2, "On");
			ConfigUI ui = new ConfigUI(variable);
			IVariableControl box = (IVariableControl)ui.InputControl;
			box.Value = changed;
			// A changed value marks the box bold and the UI modified, with no error; typing the
			// initial value back clears both flags.
			Assert.True(box.Bold && ui.Modified && !box.Error);
			box.Value = same;
			Assert.False(box.Bold || ui.Modified || box.Error);
			// The first row has no invalid input to try.
			if (bad == "") return;
			box.Value = bad;
			// Invalid input sets Error but leaves Modified false.
			Assert.True(box.Error && !ui.Modified);
		}
	}
}
