using System.Xml.Serialization;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// Provider specific SQL of a column or subselect; without a provider it is for all providers.
	/// </summary>
	public partial class HbmDetails
	{
		[XmlIgnore]
		public HbmProviderType? Provider => providerSpecified ? provider : (HbmProviderType?)null;
	}
}
