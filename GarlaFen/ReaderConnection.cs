/*
 * Serializes access to a reader link behind one mutex and builds request and reply exchanges on
 * abstract transport hooks that subclasses implement. Open, Close, Send and Command each hold
 * LockAccess for their whole run, so a Command's send and its reply collection cannot interleave
 * with another thread's traffic. Command sends bytes, polls for the first reply, keeps reading
 * until the line stays quiet, and strips an echoed copy of the request. Activity reports busy when
 * the outermost lock is taken and idle when it is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GarlaFen
{
    public abstract class ReaderConnection
    {
        public abstract bool Connected { get; }
        public abstract string Name { get; }
        protected abstract bool do_connect();
        protected abstract bool do_disconnect();
        protected abstract bool do_send(byte[] tx, int offset, int length);
        protected abstract Encoding get_encoding();
        public abstract int ReceivedLength();
        public abstract string ReceivedString(int length = -1);
        public abstract byte[] ReceivedBytes(int length = -1);
        public abstract byte ReadByte();

        /// <summary>
        /// The result is do_connect's, taken under the lock so connecting cannot overlap a send
        /// already in progress.
        /// </summary>
        public bool Open()
        {
            using (LockAccess())
            {
                if (do_connect())
                    return true;
            }
            return false;
        }

        public void Close()
        {
            using (LockAccess())
            {
                do_disconnect();
            }
        }

        public bool Send(string tx)
        {
            // Length -1 makes the byte overload send the whole encoded array.
            return Send(get_encoding().GetBytes(tx), 0, -1);

        }

        public bool Send(byte[] tx, int offset = 0, int length = -1)
        {
            using (LockAccess())
            {
                // A negative length means everything from offset to the end: 10 bytes with offset
                // 3 sends 7.
                return do_send(tx, offset, (length < 0) ? tx.Length - offset : length);
            }

        }

        /// <summary>
        /// Encodes with the subclass encoding; on failure rx stays an empty string rather than
        /// holding partial data.
        /// </summary>
        public bool Command(string tx, int timeout, out string rx, int min_quiet_time = 250)
        {
            List<byte> list = new List<byte>();
            rx = "";
            if (!Command(get_encoding().GetBytes(tx), timeout, list, min_quiet_time))
                return false;
            rx = get_encoding().GetString(list.ToArray());
            return true;
        }

        public bool Command(byte[] tx, int timeout, List<byte> rx, int min_quiet_time = 250)
        {

            // The lock spans sending and all reading, so no other caller's traffic lands in this
            // reply.
            using (LockAccess())
            {
                if (!do_send(tx, 0, tx.Length))
                {
                    Trace.WriteLine("Command failed to send");
                    return false; //send command failed
                }

                if (wait_for_data(timeout, rx))
                {
                    wait_for_quiet(min_quiet_time, rx);
                    // If the reply starts with the exact request bytes, the link echoed it: tx
                    // "ab" with rx "abok" leaves "ok". When only the echo came, a second wait with
                    // the rest of the timeout fetches the reply; if timeout minus min_quiet_time
                    // is zero or less, the buffer is checked once without waiting. Command still
                    // returns true then, with rx possibly empty.
                    if (detect_echo(tx, rx))
                    {
                        rx.RemoveRange(0, tx.Length);
                        if (rx.Count < 1)
                        {
                            if (wait_for_data(timeout - min_quiet_time, rx))
                            {
                                wait_for_quiet(min_quiet_time, rx);
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Timed out!");
                    return false;
                }
            }
            // Logged as ISO-8859-1 whatever get_encoding returns, so each byte maps to one
            // character.
            Debug.WriteLine(Encoding.GetEncoding("ISO-8859-1").GetString(rx.ToArray()));
            return true;
        }

        /// <summary>
        /// Needs rx at least as long as tx and equal to it byte for byte at the front.
        /// </summary>
        private bool detect_echo(Byte[] tx, List<byte> rx)
        {
            if (rx.Count < tx.Length)
                return false;
            for (int i = 0; i < tx.Length; i++)
                if (tx[i] != rx[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Polls every 10 ms until any bytes arrive or timeout ms pass, then takes whatever is
        /// buffered at that moment, which may be only the start of the reply.
        /// </summary>
        private bool wait_for_data(int timeout, List<byte> rx)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rxLen = ReceivedLength();
            while (rxLen <= 0 && sw.ElapsedMilliseconds < timeout)
            {
                Thread.Sleep(10);
                rxLen = ReceivedLength();
            }
            if (rxLen > 0)
            {
                rx.AddRange(ReceivedBytes());
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each arrival restarts the stopwatch, so it returns only after timeoutMs with nothing
        /// new: with 250 and a last byte at 100 ms, it ends near 350 ms.
        /// </summary>
        private void wait_for_quiet(int timeoutMs, List<byte> rx)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (ReceivedLength() > 0)
                {
                    rx.AddRange(ReceivedBytes());
                    sw.Reset();
                    sw.Start();
                }
                else
                {
                    Thread.Sleep(10);
                }

            }

        }

        private Mutex port_lock = new Mutex();
        /// <summary>
        /// Guid.Empty means unlocked. The outermost LockAccess issues a fresh Guid, and only that
        /// Guid can release the mutex; a nested LockAccess of the holding thread shares it.
        /// </summary>
        private Guid lock_id = Guid.Empty;
        /// <summary>
        /// How many LockAccess calls of the holding thread are not yet unlocked.
        /// </summary>
        private int lock_depth = 0;
        protected ReaderConnection()
        {
           
        }

        /// <summary>
        /// Blocks until the mutex is free. Only the outermost call of the holding thread issues a
        /// key and raises Activity busy; this class uses the returned lock in using blocks.
        /// </summary>
        public ConnectionLock LockAccess()
        {
            Console.WriteLine("{0} is requesting the mutex", Thread.CurrentThread.Name);
            port_lock.WaitOne();
            Debug.WriteLine(Name + " LOCKED");
            // The mutex lets its holder in again (Send or Command inside a held lock); that nested
            // lock keeps the held key, so its unlock does not end the outer one.
            if (lock_depth++ > 0) return new ConnectionLock(this, lock_id);
            Debug.Assert(lock_id == Guid.Empty, "lock access", "lock_id = {0}", lock_id);
            lock_id = Guid.NewGuid();
            send_activity(true);
            return new ConnectionLock(this, lock_id);
        }

        /// <summary>
        /// A key that does not match leaves the mutex held and only logs. Each matching call
        /// releases one hold, pairing with one WaitOne in LockAccess.
        /// </summary>
        public void UnlockAccess(Guid key)
        {
            if (lock_id == key)
            {
                // Only the outermost unlock clears the key, and before the mutex is free, so the
                // next holder's key is not cleared after it was set.
                bool last = --lock_depth == 0;
                try
                {
                    if (last) lock_id = Guid.Empty;
                    port_lock.ReleaseMutex();
                    Debug.WriteLine(Name + " UNLOCKED");
                }
                catch (Exception e)
                {
                    // An exception from releasing is shown to the user and not rethrown; an
                    // outermost unlock still reports idle afterwards.
                    MessageBox.Show(e.Message);

                }
                if (last) send_activity(false);
            }
            else
            {
                Debug.WriteLine("attempt to unlock " + Name + " with wrong lock key");
            }
        }

        public event System.EventHandler<ReaderConnectionActivityEventArgs> Activity;

        /// <summary>
        /// Reads lock_id without taking the mutex, so the answer can change right after it returns.
        /// </summary>
        public bool IsLocked()
        {
            return (lock_id != Guid.Empty);
        }

        protected void send_activity(bool busy)
        {
            if (Activity != null)
               Activity(this, new ReaderConnectionActivityEventArgs(busy));
        }

    }


    /// <summary>
    /// Carries a connected flag and an error flag, both fixed at construction.
    /// </summary>
    public class ReaderConnectionChangeEventArgs :EventArgs
    {
        private bool _connected;
        private bool _error;

        public bool Connected
        {
            get { return _connected; }
        }

        public bool Error
        {
            get { return _error; }
        }

        public ReaderConnectionChangeEventArgs(bool connected, bool error)
        {
            _connected = connected;
            _error = error;
        }
    }

    /// <summary>
    /// Busy is true when the outermost lock is taken and false after its release.
    /// </summary>
    public class ReaderConnectionActivityEventArgs : EventArgs
    {
        private bool _busy;

        public bool Busy
        {
            get { return _busy; }
        }

        public ReaderConnectionActivityEventArgs(bool busy)
        {
            _busy = busy;
        }
    }


}
