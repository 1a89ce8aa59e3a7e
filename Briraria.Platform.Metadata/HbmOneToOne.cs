/*
 * Adapts a one-to-one reference to the relationship and property-mapping interfaces. Formulas take
 * the place of columns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	public partial class HbmOneToOne : ILeaf, IRelationship, IFormulasMapping, IEntityPropertyMapping, IApiAccessibleProperty, IChild
	{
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
		/// Never null; an absent element gives an empty array.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<HbmFormula> Formulas => formula ?? new HbmFormula[0];

		[XmlIgnore]
		public HbmPropertyApiAccess ApiAccess => apiaccess;
	}
}
