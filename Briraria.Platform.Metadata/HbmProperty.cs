/*
 * Adapts an ordinary property to the property interfaces. Its column and formula elements sit
 * mixed in Items. Columns and Formula pick them out there, and the bounds honour the Specified
 * flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;
using static Briraria.Platform.Metadata.ComponentLinks;

namespace Briraria.Platform.Metadata
{
	public partial class HbmProperty : IProperty, IEntityPropertyMapping, IApiAccessibleProperty, IChild
	{
		/// <summary>
		/// Cache slot for the Columns helper, passed by ref.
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
		public IEnumerable<HbmColumn> Columns => Columns(Of<HbmColumn>(Items).ToArray(), column, ref _columns, true);

		/// <summary>
		/// The type attribute or else the type element.
		/// </summary>
		[XmlIgnore]
		public HbmType Type => type1 != null ? new HbmType { name = type1 } : type;

		/// <summary>
		/// The formula attribute or else the text of the first formula element.
		/// </summary>
		[XmlIgnore]
		public string Formula => formula ?? Of<HbmFormula>(Items).FirstOrDefault()?.Text.JoinString()?.Trim();

		[XmlIgnore]
		public string Default => @default;

		[XmlIgnore]
		public bool Required => required;

		[XmlIgnore]
		public int? MinValue => minvalueSpecified ? minvalue : (int?)null;

		[XmlIgnore]
		public int? MaxValue => maxvalueSpecified ? maxvalue : (int?)null;

		[XmlIgnore]
		public string UpperPropertyRef => upperpropertyref;

		[XmlIgnore]
		public bool UseProviderNaming => useprovidernaming;

		[XmlIgnore]
		public bool Mapped => mapped;

		[XmlIgnore]
		public bool ApiNotNull
		{
			get => apinotnull;
			// The only setter here; it writes straight through to the serialized field.
			set => apinotnull = value;
		}

		[XmlIgnore]
		public HbmPropertyApiAccess ApiAccess => apiaccess;

		[XmlIgnore]
		public IDictionary<string, MetaAttribute> MappedMetaData => MetaData(meta);
	}
}
