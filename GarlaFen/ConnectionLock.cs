using System;

namespace GarlaFen
{
    /// <summary>
    /// Held access to a connection, as LockAccess hands it out; disposing it unlocks.
    /// </summary>
    public class ConnectionLock : IDisposable
    {
        private ReaderConnection connection;
        private Guid key;

        public ConnectionLock(ReaderConnection connection, Guid key)
        {
            this.connection = connection;
            this.key = key;
        }

        public void Dispose()
        {
            if (connection != null) connection.UnlockAccess(key);
            connection = null;
        }
    }
}
