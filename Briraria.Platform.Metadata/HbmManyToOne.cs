/*
 * Adapts a many-to-one reference to the leaf, relationship and property-mapping interfaces. It
 * exposes the target class, the foreign key columns, the API access and the parent link.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmManyToOne : ILeaf, IRelationship, IEntityPropertyMapping, IApiAccessibleProperty, IChild
	{
		/// <summary>
		/// Passed by ref so the Columns helper can keep its result.
		/// </summary>
		private HbmColumn[] _columns;

		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		[XmlIgnore]
		public string Class => @class;

		/// <summary>
		/// The foreign key columns.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<HbmColumn> Columns => Columns(column, column1, ref _columns, false);

		/// <summary>
		/// Read directly from the mapping; unlike ApiNotNull on properties, it has no setter.
		/// </summary>
		[XmlIgnore]
		public HbmPropertyApiAccess ApiAccess => apiaccess;
	}
}
