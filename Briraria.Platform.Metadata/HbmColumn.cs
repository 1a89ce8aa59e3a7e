using System.Xml.Serialization;

namespace Briraria.Platform.Metadata
{
	public partial class HbmColumn
	{
		/// <summary>
		/// The fixed-length attribute; null when it is not given.
		/// </summary>
		[XmlIgnore]
		public bool? FixedLength => fixedlengthSpecified ? fixedlength : (bool?)null;

		[XmlIgnore]
		public bool? Unicode => unicodeSpecified ? unicode : (bool?)null;

		[XmlIgnore]
		public HbmTimezoneType? Timezone => timezoneSpecified ? timezone : (HbmTimezoneType?)null;

		[XmlIgnore]
		public HbmAccuracyType? Accuracy => accuracySpecified ? accuracy : (HbmAccuracyType?)null;
	}
}
