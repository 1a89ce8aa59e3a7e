using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A reference to one of several entities: the first column holds the type value (a meta-value),
	/// the second the key.
	/// </summary>
	public partial class HbmAny : ILeaf, IEntityPropertyMapping, IApiAccessibleProperty, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		[XmlIgnore]
		public IEnumerable<HbmColumn> Columns => column ?? new HbmColumn[0];

		[XmlIgnore]
		public IEnumerable<HbmMetaValue> MetaValues => metavalue ?? new HbmMetaValue[0];

		[XmlIgnore]
		public HbmPropertyApiAccess ApiAccess => apiaccess;
	}
}
