/*
 * Adapts the discriminator to the property interfaces. Only the name, id, columns, type, API flags
 * and parent come from the mapping. Default, Formula, Required and the other property settings are
 * fixed constants.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// The discriminator column of a class hierarchy, mapped to the property named by "name".
	/// </summary>
	public partial class HbmDiscriminator : IProperty, IEntityPropertyMapping, IApiAccessibleProperty, IChild
	{
		/// <summary>
		/// Passed by ref to the Columns helper, so the helper can store its result here between
		/// reads.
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
		public IEnumerable<HbmColumn> Columns => Columns(column, column1, ref _columns, true);

		[XmlIgnore]
		public HbmType Type => new HbmType { name = type };

		[XmlIgnore]
		public bool ApiNotNull
		{
			get => apinotnull;
			// The setter writes straight through to the field that is serialized.
			set => apinotnull = value;
		}

		[XmlIgnore]
		public HbmPropertyApiAccess ApiAccess => apiaccess;

		/// <summary>
		/// This and the members below are fixed, so a discriminator always reads as mapped and not
		/// required, with no default, formula, bounds or provider naming.
		/// </summary>
		[XmlIgnore]
		public string Default => null;

		[XmlIgnore]
		public string Formula => null;

		[XmlIgnore]
		public bool Mapped => true;

		[XmlIgnore]
		public int? MaxValue => null;

		[XmlIgnore]
		public int? MinValue => null;

		[XmlIgnore]
		public bool Required => false;

		[XmlIgnore]
		public string UpperPropertyRef => null;

		[XmlIgnore]
		public bool UseProviderNaming => false;
	}
}
