/*
 * Gives a key's columns through the shared Columns helper, passing false as the relationships do.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmKey
	{
		private HbmColumn[] _columns;

		[XmlIgnore]
		public IEnumerable<HbmColumn> Columns => Columns(column, column1, ref _columns, false);
	}
}
