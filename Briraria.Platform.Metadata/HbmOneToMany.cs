/*
 * Exposes the target class of a one-to-many.
 */
using System.Xml.Serialization;

namespace Briraria.Platform.Metadata
{
	public partial class HbmOneToMany : IRelationship
	{
		[XmlIgnore]
		public string Class => @class;
	}
}
