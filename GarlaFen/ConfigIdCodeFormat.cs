namespace GarlaFen
{
	public class ConfigIdCodeFormat // Configuration ID Code Format
	{
		public readonly PredefinedConfigOptions id;
		public readonly string name; // display name
		public readonly string description_en; // short description
		public readonly string example; // example output for this configuration
		public readonly int group;

		public ConfigIdCodeFormat(PredefinedConfigOptions id, string name, string description_en, string example, int group)
		{
			this.id = id;
			this.name = name;
			this.description_en = description_en;
			this.example = example;
			this.group = group;
		}

		/// <summary>
		/// Equality compares only id, so two formats with different names or examples but the same
		/// option are equal. A null operand equals only null.
		/// </summary>
		public static bool operator ==(ConfigIdCodeFormat l, ConfigIdCodeFormat r)
		{
			if (ReferenceEquals(l, null) || ReferenceEquals(r, null)) return ReferenceEquals(l, r);
			return l.id == r.id;
		}

		public static bool operator !=(ConfigIdCodeFormat l, ConfigIdCodeFormat r)
		{
			return !(l == r);
		}
	}
}
