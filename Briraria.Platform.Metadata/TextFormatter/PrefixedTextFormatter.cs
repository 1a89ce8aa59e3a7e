namespace Briraria.Platform.Metadata.TextFormatter
{
	/// <summary>
	/// Puts a prefix before a name, e.g. "_" before a property name for its field.
	/// </summary>
	public class PrefixedTextFormatter
	{
		private readonly string _prefix;

		public PrefixedTextFormatter(string prefix)
		{
			_prefix = prefix;
		}

		public string FormatText(string text)
		{
			return _prefix + text;
		}
	}
}
