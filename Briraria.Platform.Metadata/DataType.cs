namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// The kind of value of a property. The names of the mapping types (Int32, String, ...) and the
	/// upper-case SQL-like names (INT, STRING, ...) are aliases of the value kinds they stand for, so
	/// that a type read from a mapping compares equal to either spelling.
	/// </summary>
	public enum DataType
	{
		Text = 0,
		TextMultiline = 1,
		Integer = 2,
		Decimal = 3,
		Double = 4,
		Short = 5,
		Integer32 = 6,
		Integer64 = 7,
		Float = 8,
		Guid = 9,
		File = 10,
		Binary = 11,
		AnsiText = 12,
		Boolean = 13,
		Date = 14,
		DateTime = 15,
		Time = 16,
		Reference = 17,
		Image = 18,
		Animation = 19,
		Datetimeoffset = 20,
		CHAR = 21,

		String = Text,
		Byte = Integer,
		Int16 = Short,
		Int32 = Integer32,
		Int64 = Integer64,
		Single = Float,
		BinaryBlob = File,
		StringClob = AnsiText,
		Xml = AnsiText,
		Json = AnsiText,
		TimeSpan = Time,
		TimeOfDay = Time,
		Entity = Reference,

		STRING = Text,
		BYTE = Integer,
		SHORT = Short,
		INT = Integer32,
		LONG = Integer64,
		BOOL = Boolean,
		DATE = Date,
		DATETIME = DateTime,
		TIMESTAMP = Datetimeoffset,
		TIMESPAN = Time,
		GUID = Guid,
	}
}
