using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarlaFen
{
    /// <summary>
    /// Root Class that is used by all reader protocol classes
    /// </summary>
    public abstract class ReaderProtocol
    {
        #region Public Delegates
        /// <summary>
        /// Receives one raw line from the reader, cut at '\r' and trimmed. It is not decoded into
        /// an RFIDTag.
        /// </summary>
        public delegate void TagReadDel(string tag_str); // Used for event for live tag reading
        public delegate void ProgressDel(int progress, int total);

        #region Custom Task Delegates
        public delegate string InformationTaskDel();
        public delegate void CustomTaskDel();
        public delegate void CustomOptionChangeDel(bool on);
        public enum CustomTasks { Action = 0, Option=1 };
        #endregion
        #endregion

        #region Public Classes
        public class Task
        {
            public string Name { get; protected set; }
            public string Information { get; protected set; }

            public Task(string name, string info = "")
            {
                this.Name = name;
                this.Information = info;
            }
        }

        public class ActionTask : Task
        {
            public CustomTaskDel DoTask { get; protected set; }

            public ActionTask(CustomTaskDel func, string name, string info = "") : base(name, info)
            {
                this.DoTask = func;
            }
        }

        public class OptionTask : Task
        {
            private bool _value;
            private CustomOptionChangeDel Change;
            /// <summary>
            /// Change runs on every assignment, even when the value is unchanged. The constructor
            /// sets _value directly, so the initial value never fires it.
            /// </summary>
            public bool Value { get { return _value; } set { _value = value; if (this.Change != null) this.Change(value); } }

            public OptionTask(CustomOptionChangeDel change, string name, bool initial_value, string info = "") : base(name, info)
            {
                this.Change = change;
                _value = initial_value;
            }
        }

        public class InformationTask : Task
        {
            InformationTaskDel task;

            public InformationTask(InformationTaskDel get_info, string name, string info = "") : base(name, info)
            {
                task = get_info;
            }

            /// <summary>
            /// Runs the delegate on every call; nothing is cached.
            /// </summary>
            public string GetInformation() { return task(); }
        }
        #endregion

        protected ReaderConnection _connection = null;
        protected Thread ping_thread = null;
        /// <summary>
        /// Guards abort_thread and listen_thread between callers and the listen thread.
        /// </summary>
        private object thread_lock = new object();
        private Thread listen_thread = null;
        private bool abort_thread = false;
        private DateTime last_activity;

        #region Properties
        public ReaderConnection Connection { get { return _connection; } }
        public bool Busy { get { return _connection != null && _connection.IsLocked(); } }
        #endregion

        /// <summary>
        /// Destructor
        /// </summary>
        ~ReaderProtocol()
        {
            // Disconnect nulls _connection, so the ping thread's next pass, at most about a second
            // later, fails its check and returns, letting this Join finish.
            Disconnect();
            if (ping_thread != null)
                if (ping_thread.IsAlive)
                    ping_thread.Join();
        }

        #region Virtual Properties - must be overridden
        /// <summary>
        /// Name of the protocol used by the reader
        /// </summary>
        public abstract string ProtocolName { get; }

        /// <summary>
        /// Common Device ID for the reader
        /// </summary>
        public abstract string DeviceID { get; }

        /// <summary>
        /// Common Device Name
        /// </summary>
        public abstract string DeviceName { get; }

        /// <summary>
        /// Software & Hardware Version of the reader
        /// </summary>
        public abstract string SoftwareVersion { get; }
        #endregion

        #region Virtual Properties - can be overridden
        /// <summary>
        /// Must be called while connected
        /// </summary>
        public virtual string MemoryLevel { get { return string.Empty; } }

        /// <summary>
        /// Must be called while connected
        /// </summary>
        public virtual string HardwareVersion { get { return string.Empty; } } // Hardware version info
        public virtual string BluetoothVersion { get { return string.Empty; } }
        public virtual string BluetoothHardware { get { return string.Empty; } }
        public virtual bool BluetoothActive { get { return false; } }
        #endregion

        #region Specification and Testing
        /// <summary>
        /// Tests a connection if this protocol works with it
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>True if protocol works</returns>
        protected abstract bool test_connection(ReaderConnection connection);
        public event EventHandler<ReaderConnectionChangeEventArgs> ConnectionClose;
        #endregion

        #region Progress Event Used by Long Operation Reader Commands
        public event ProgressDel Progress;
        protected void send_progress(int progress, int total)
        {
            if (this.Progress != null)
                this.Progress(progress, total);
        }
        #endregion

        /// <summary>
        /// Reader connection name
        /// </summary>
        public virtual string PortName
        {
            get
            {
                return (_connection != null) ? _connection.Name : "";
            }
        }

        #region Connection functions
        public bool Connect(ReaderConnection connection)
        {
            // The protocol is tested before _connection is assigned. A failed test sets
            // _connection to null without closing any previous connection, so disconnect first.
            if (test_connection(connection))
            {
                _connection = connection;
                // On the first Connect, ping_thread is null and this returns at once;
                // start_ping_thread sets last_activity itself.
                activity();
                start_ping_thread();

                return true;
            }
            else
            {
                _connection = null;
                return false;
            }
        }

        public void Disconnect(bool error=false)
        {
            // Listening stops first, waiting up to 2 s, so the listen thread is not reading while
            // the link closes.
            if (LiveRecording) StopLiveRecording();
            // Read once, so another thread's Disconnect that clears _connection meanwhile cannot
            // leave this one with null.
            ReaderConnection connection = _connection;
            if (connection != null)
            {
                if (connection.Connected)
                {
                    // Runs while the link is still connected, so a protocol can send final
                    // commands before Close.
                    closing_connection();
                    connection.Close();
                }
                _connection = null;

                // Raised only when a connection existed. The error flag is true when reached
                // through connection_error.
                if (ConnectionClose != null)
                {
                    ConnectionClose(this, new ReaderConnectionChangeEventArgs(false, error));
                }
            }
        }

        virtual protected void closing_connection() { }
        #endregion

        #region Live Tag Listening
        public event TagReadDel LiveTag;
        protected void send_live_tag(string tag)
        {
            if (LiveTag != null) LiveTag(tag);
        }

        public bool LiveRecording
        {
            get
            {
                lock (thread_lock)
                {
                    return (listen_thread != null && listen_thread.IsAlive);
                }
            }
        }

        public void StartLiveRecording()
        {
            lock (thread_lock)
            {
                // Returns while listen_thread is set, even if that thread has ended. Only
                // StopLiveRecording clears it, so call it before starting again.
                if (listen_thread != null) return;
                abort_thread = false;
                listen_thread = new Thread(listen_to_port);
                listen_thread.Name = "listen_reader_thread";
                listen_thread.IsBackground = true;
                listen_thread.Start();
                Console.WriteLine("StartLiveRecording");
            }
        }

        public void StopLiveRecording()
        {
            Thread listener;
            lock (thread_lock)
            {
                // The listen loop checks this flag once per pass, at most about 50 ms apart while
                // idle.
                abort_thread = true;
                listener = listen_thread;
            }
            // The listen thread itself gets here through connection_error and returns right
            // after, so it does not wait for itself.
            if (listener != null && listener != Thread.CurrentThread)
                listener.Join(2000);
            lock (thread_lock)
            {
                // Kept while the thread still runs after the 2 s wait, so a start cannot put a
                // second listener beside it; a later stop clears it once it has ended.
                if (listener == Thread.CurrentThread || (listener != null && !listener.IsAlive))
                    listen_thread = null;
            }
            Console.WriteLine("StopLiveRecording");
        }

        protected virtual void listen_to_port()
        {
            string buffer = "";
            int queued_bytes = 0;

            _connection.ReceivedBytes(-1);
            // Read once per pass: a Disconnect that did not wait for this thread (a tag handler
            // slower than its 2 s) clears _connection, and the loop then ends instead of throwing.
            while (_connection is ReaderConnection connection && connection.Connected)
            {
                lock (thread_lock)
                {
                    if (abort_thread) return; // abort thread
                }

                try
                {
                    // Reading is skipped while a command or download holds the lock, so those
                    // bytes go to that operation.
                    if (!_connection.IsLocked())
                    {
                        queued_bytes = _connection.ReceivedLength();
                        if (queued_bytes > 0)
                        {
                            using (_connection.LockAccess())
                            {
                                buffer += _connection.ReceivedString();
                                Console.Write("thread listen: ");
                                Console.WriteLine(buffer);
                                last_activity = DateTime.Now;
                            }
                        }
                        else if (queued_bytes == -1) // something wrong happenned, or com port was closed
                        {
                            // A length of -1 is taken as a closed or failed port; the catch below
                            // disconnects with the error flag set.
                            throw new Exception("Wrong length");
                        }
                    }
                }
                catch
                {
                    connection_error();
                    return;
                }

                // One line is sent per pass with no sleep between, so queued lines go out back to
                // back. Example: "A\r\nB\rC" sends "A", then "B" (Trim drops the "\n"), and keeps
                // "C" until its '\r' arrives.
                int pos = buffer.IndexOf('\r');
                if (pos >= 0) // got one
                {
                    send_live_tag(buffer.Substring(0, pos).Trim());
                    buffer = buffer.Remove(0, pos + 1);
                }
                else // no more to the tag
                {
                    try
                    {
                        Thread.Sleep(50);
                    }
                    catch (ThreadInterruptedException error)
                    {
                        throw new ThreadInterruptedException(error.Message);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Does nothing until the ping thread exists.
        /// </summary>
        protected void activity() // call from within thread to update last_activity member
        {
            if (ping_thread == null)
                return;

            // Uses the same lock as the ping loop, so this never interleaves with a ping check.
            lock (ping_thread)
            {
                last_activity = DateTime.Now;
            }
        }

        protected void connection_error()
        {
            Disconnect(true); // just disconnect - after done de-initializing threads etc.
        }

        #region Connection Ping Thread
        private void start_ping_thread()
        {
            last_activity = DateTime.Now;
            ping_thread = new Thread(ping_thread_routine);
            ping_thread.Name = "ping_reader_thread";
            ping_thread.IsBackground = true;
            ping_thread.Start();
        }

        private void ping_thread_routine()
        {
            // A Connect starts a new ping thread in ping_thread; the one it replaces ends here on
            // its next pass instead of pinging beside it.
            while (ping_thread == Thread.CurrentThread)
            {
                // The lock is held across up to three test_connection calls, so activity() callers
                // wait while a ping runs.
                lock (ping_thread)
                {
                    try
                    {
                        if (_connection == null || !_connection.Connected)
                        {
                            throw new Exception("No connection");
                        }
                        else if (_connection.IsLocked())
                        {
                            // A locked connection means an operation is running. Counting it as
                            // activity keeps pings from breaking into long transfers.
                            last_activity = DateTime.Now;
                        }
                        else if (DateTime.Now.Subtract(last_activity).TotalSeconds > 10)
                        {
                            // Stale received data is dropped so it is not taken as the ping reply.
                            _connection.ReceivedString(); // clears any leftover buffer
                            // do a ping

                            if (!test_connection(_connection)) // not currently connected.. may be failed reading the ID (not connected)
                            {
                                if (!test_connection(_connection)) // do it twice to test for ID exchange failure
                                {
                                    if (!test_connection(_connection)) // might just be busy, try (3)
                                    {
                                        throw new Exception("ping failed");
                                    }
                                }
                            }

                            last_activity = DateTime.Now;
                        }
                    }
                    catch
                    {
                        // Disconnects with the error flag set and raises ConnectionClose from this
                        // thread while the lock is held.
                        connection_error();
                        return; // abort
                    }
                }
                Thread.Sleep(1000);
            }
        }
        #endregion

        #region Custom Tasks
        /// <summary>
        /// Returns a list of custom tasks the reader can do - these are high level
        /// </summary>
        /// <returns></returns>
        public virtual Task[] ReaderTasks()
        {
            return new Task[0];
        }

        public event Action<string> TaskMessage;
        protected void send_task_message(string msg)
        {
            if (TaskMessage != null) TaskMessage(msg);
        }

        #endregion

        #region Updateable parts of the reader

        public virtual IReaderReprogram[] Updateables() { return new IReaderReprogram[0]; }

        #endregion

        #region Historic Log File manipulations

        public abstract object CurrentFileID();
        public abstract ReaderFile[] GetFileList();
        public abstract TagRead[] GetFile(ReaderFile file);
        public abstract bool ClearMemory();

        #endregion
    }
}
