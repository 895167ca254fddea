using System;

namespace GarlaFen
{
	/// <summary>
	/// Struct that holds multiple values read from a tag
	/// </summary>
	public struct TagRead
	{
		private RFIDTag _tag;
		private DateTime? _timestamp;
		private string[] _fields;

		/// <summary>
		/// Tag read constructor, at least the tag must be known
		/// </summary>
		/// <param name="Tag">Tag</param>
		/// <param name="Timestamp">Time (optional)</param>
		/// <param name="Fields">For example ISOBuffer split with delimiter</param>
		public TagRead(RFIDTag Tag, DateTime? Timestamp = null, string[] Fields = null)
		{
			_tag = Tag;
			_timestamp = Timestamp;
			_fields = Fields;
		}
		public RFIDTag Tag
		{
			get { return _tag; }
		}

		public DateTime? Timestamp
		{
			get { return _timestamp; }
		}

		/// <summary>
		/// Fields is the only settable part, so fields can be attached after the read is created.
		/// The array is stored as given, not copied.
		/// </summary>
		public string[] Fields
		{
			set { _fields = value; }
			get { return _fields; }
		}
	}
}
