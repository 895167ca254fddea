/*
 * Keeps one shared list of connected reader devices and tracks which of them is active. Testing a
 * connection opens it, probes it with each known protocol and, when one answers, adds, initialises
 * (clock, configuration, language) and activates the device. Progress and results are reported
 * only through the Connection events and ActiveDeviceChange. When started with
 * TestNewConnectionAsync these events fire on the worker thread, so listeners must marshal to
 * their UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using GarlaFen;

namespace PetReader_SW
{
	public class StatusEventArgs : EventArgs
	{
		public string Message { get; private set; }

		public StatusEventArgs(string msg)
		{
			Message = msg;
		}
	}

	public class ProgressEventArgs : EventArgs
	{
		public int Total { get; private set; }
		public int Complete { get; private set; }
		/// <summary>
		/// Integer percentage, truncated: Complete 3 of Total 8 gives 300 / 8 = 37. Total must be
		/// non-zero.
		/// </summary>
		public int Percentage { get { return 100 * Complete / Total; } }

		public ProgressEventArgs(int complete, int total)
		{
			Total = total;
			Complete = complete;
		}
	}

	public class ResultEventArgs : EventArgs
	{
		public bool Successful { get; private set; }

		public ResultEventArgs(bool success)
		{
			Successful = success;
		}
	}
	public sealed class ReaderManager
	{
		ReaderManager()
		{

		}

		static readonly ReaderManager instance = new ReaderManager();
		public static ReaderManager Instance { get { return instance; } }

		public event StatusEventHandler ConnectionMessage;
		public event ResultEventHandler ConnectionResult;
		public event StatusEventHandler ConnectionError;

		public event EventHandler ActiveDeviceChange;

		List<ReaderProtocol> devices = new List<ReaderProtocol>();
		int active_device = -1;


		public ReaderProtocol ActiveDevice
		{
			// An out-of-range index is not an error: with active_device -1 and two devices the
			// getter returns devices[1]; it gives null only when the list is empty.
			get
			{
				if (active_device >= 0 && active_device < devices.Count)
					return devices[active_device];
				else if (devices.Count > 0)
					return devices[devices.Count - 1];
				else
					return null;
			}
		}

		public int DeviceCount { get { return devices.Count; } }

		ReaderConnection last_connection = null;

		/// <summary>
		/// With no argument the active device is removed. It is disconnected, dropped, and the
		/// newest remaining device becomes active, or -1 when none remain.
		/// </summary>
		public void RemoveDevice(ReaderProtocol device = null)
		{
			if (device == null) device = ActiveDevice;

			if (device != null)
			{
				device.Disconnect(false);

				if (devices.Count > 0)
					devices.Remove(device);

				change_active(devices.Count - 1);
			}
		}

		/// <summary>
		/// Any index not below Count becomes -1, and the change event fires even when the index is
		/// unchanged.
		/// </summary>
		void change_active(int index)
		{
			if (index < devices.Count)
				active_device = index;
			else
				active_device = -1;

			if (ActiveDeviceChange != null) ActiveDeviceChange(this, new EventArgs());
		}

		public void ReconnectLastConnection()
		{
			if (last_connection != null)
				TestNewConnectionAsync(last_connection);
		}

		/// <summary>
		/// Returns at once. The worker takes the UI culture chosen by LangManager so localized
		/// messages match, and as a background thread it doesn't keep the process alive. The
		/// outcome arrives only through ConnectionResult.
		/// </summary>
		public void TestNewConnectionAsync(ReaderConnection connection)
		{
			Thread t = new Thread(new ParameterizedThreadStart(new_connection_thread));
			t.CurrentUICulture = CultureInfo.GetCultureInfo(LangManager.GetLang());
			t.IsBackground = true;
			t.Start(connection);
		}

		void new_connection_thread(object o_connection)
		{
			ReaderConnection connection = (ReaderConnection)o_connection;
			connection_result(TestNewConnection(connection));
		}

		/// <summary>
		/// The device is added and initialised before it is made active, so ActiveDeviceChange
		/// listeners see a configured device. A failed open or probe returns false without touching
		/// the list, and a serial port name is saved only after a reader answered.
		/// </summary>
		public bool TestNewConnection(ReaderConnection connection)
		{
			connection_message("Testing " + connection.Name + "... ");

			ReaderProtocol device = null;

			if (!connection.Open())
			{
				connection_message(Resource_Labels.ConnectionBusy); 
				return false;
			}
			
			device = find_device_on_link(connection);
			
			if (device == null)
			{
				connection.Close();
				connection_message(Resource_Labels.ConnectionNoReader);
				return false;
			}
			
			if (connection is ReaderSerial)
			{
				Properties.Settings.Default.COM_Port = connection.Name;
				Properties.Settings.Default.Save();
			}
			

			devices.Add(device);



			initialise_device(device);

			change_active(devices.Count - 1);
			device.ConnectionClose += Reader_ConnectionClose;

			last_connection = connection;
			return true;
		}

		/// <summary>
		/// Ignored when no device is registered. An error close reports the loss before the closing
		/// device is removed.
		/// </summary>
		void Reader_ConnectionClose(object sender, ReaderConnectionChangeEventArgs e)
		{
			if (ActiveDevice != null)
			{
				if (e.Error)
				{
					connection_error("Connection lost");
				}

				RemoveDevice((ReaderProtocol)sender);
			}
		}

		void connection_message(string message)
		{
			if (ConnectionMessage != null)
				ConnectionMessage(this, new StatusEventArgs(message));
		}

		void connection_result(bool result)
		{
			if (ConnectionResult != null)
				ConnectionResult(this, new ResultEventArgs(result));
		}

		void connection_error(string message)
		{
			if (ConnectionError != null)
				ConnectionError(this, new StatusEventArgs(message));
		}

		/// <summary>
		/// Returns the first protocol whose Connect succeeds, using fresh instances on each call.
		/// The list holds one protocol, so a link where it doesn't answer yields null.
		/// </summary>
		ReaderProtocol find_device_on_link(ReaderConnection connection)
		{
			ReaderProtocol[] all_protocols = new ReaderProtocol[]
		{ new ValbelioLpr() };

			foreach (var protocol in all_protocols)
			{
				if (protocol.Connect(connection))
				{
					return protocol;
				}
			}

			return null;
		}


		/// <summary>
		/// Each step runs only for devices with the matching interface, and a failed clock set is
		/// reported without stopping the later steps. The language is written only when it differs
		/// from the saved setting.
		/// </summary>
		void initialise_device(ReaderProtocol device)
		{
			//Set the time
			if (Properties.Settings.Default.APP_sync_clock) //Automatically synchronize clock
			{
				if (device is IReaderClock)
				{
					connection_message(Resource_Labels.SettingClock);

					if (!((IReaderClock)device).SetClock(DateTime.Now))
					{
						connection_message(Resource_Labels.SettingClockFailed);
					}
				}
			}

			//download config
			if (device is IReaderConfig)
			{
				// Configuration is not downloaded here for ValbelioAFX100 readers.
				if (!(device is ValbelioAFX100))
				{
					connection_message(Resource_Labels.RetrievingConfiguration);
					((IReaderConfig)device).GetVariables();
				}
			}

			//Ensure language is correct
			if (device is IReaderLocalizable)
			{
				var language = ((IReaderLocalizable)device).GetLanguage();
				if (language != Properties.Settings.Default.Language)
				{
					connection_message(Resource_Labels.SettingLanguage);
					((IReaderLocalizable)device).SetLanguage(Properties.Settings.Default.Language);
				}
			}
		}


	}
}
