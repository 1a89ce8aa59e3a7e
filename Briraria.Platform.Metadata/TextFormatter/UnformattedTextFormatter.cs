namespace Briraria.Platform.Metadata.TextFormatter
{
	/// <summary>
	/// Leaves a name as it is.
	/// </summary>
	public class UnformattedTextFormatter
	{
		public string FormatText(string text)
		{
			return text;
		}
	}
}
