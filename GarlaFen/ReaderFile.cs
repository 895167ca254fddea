using System;

namespace GarlaFen
{
    /// <summary>
    /// Listing of files on the reader
    /// </summary>
    public struct ReaderFile
    {
        private string _name;
        private object _id;
        private DateTime? _created;
        private int? _count;
        /// <summary>
        /// Fields keeps the caller's array itself, so later changes to that array show through.
        /// </summary>
        private string[] _fields;

        /// <summary>
        /// Create new Reader File Item Structure
        /// </summary>
        /// <param name="name">Visually display name</param>
        /// <param name="id">Unique ID for the Reader File</param>
        /// <param name="created">Date this reader file was created</param>
        /// <param name="count">Optional: total number of tags stored in file</param>
        /// <param name="fields">Optional: Any or many extra fields stored with the file. Such as measurements, data, personnel, etc fields</param>
        public ReaderFile(string name, object id, DateTime? created=null, int? count=null, string[] fields=null)
        {
            _name = name;
            _id = id;
            _created = created;
            _count = count;
            _fields = fields;
        }
        public string Name { get { return _name; } }
        public object ID { get { return _id; } }
        public DateTime? CreatedDate { get { return _created; } }
        /// <summary>
        /// Count and CreatedDate are null when not supplied. A default ReaderFile also has a null
        /// Name, ID and Fields.
        /// </summary>
        public int? Count { get { return _count; } }
        public string[] Fields { get { return _fields; } }
    }
}
