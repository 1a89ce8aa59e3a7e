using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

// The XmlSerializer classes of the mapping schema (hibernate-mapping.xsd, embedded in this assembly).
// The behaviour the code generators need lives in the partial classes beside this file.
namespace Briraria.Platform.Metadata
{
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	[XmlRoot("hibernate-model", Namespace = "urn:nhibernate-mapping-2.2", IsNullable = false)]
	public partial class HbmModel
	{
		[XmlElement("hibernate-mapping")]
		public HbmMapping[] hibernatemapping;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	[XmlRoot("hibernate-mapping", Namespace = "urn:nhibernate-mapping-2.2", IsNullable = false)]
	public partial class HbmMapping
	{
		[XmlElement("class", typeof(HbmClass))]
		[XmlElement("subclass", typeof(HbmSubclass))]
		[XmlElement("joined-subclass", typeof(HbmJoinedSubclass))]
		[XmlElement("union-subclass", typeof(HbmUnionSubclass))]
		[XmlElement("extension-subclass", typeof(HbmExtensionSubclass))]
		[XmlElement("enum", typeof(HbmEnum))]
		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		[XmlElement("typedef", typeof(HbmTypedef))]
		public object[] Items;

		[XmlAttribute]
		public string id;

		[XmlAttribute("namespace")]
		public string @namespace;

		[XmlAttribute]
		public string schema;

		[XmlAttribute]
		public string context;

		[XmlAttribute]
		public string resources;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmMeta
	{
		[XmlAttribute]
		public string attribute;

		[XmlText]
		public string[] Text;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmClass
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("subselect")]
		public HbmSubselect subselect;

		[XmlElement("id", typeof(HbmId))]
		[XmlElement("composite-id", typeof(HbmCompositeId))]
		public object Item;

		[XmlElement("discriminator")]
		public HbmDiscriminator discriminator;

		[XmlElement("version")]
		public HbmVersion version;

		[XmlElement("property", typeof(HbmProperty))]
		[XmlElement("many-to-one", typeof(HbmManyToOne))]
		[XmlElement("one-to-one", typeof(HbmOneToOne))]
		[XmlElement("component", typeof(HbmComponent))]
		[XmlElement("any", typeof(HbmAny))]
		[XmlElement("set", typeof(HbmSet))]
		public object[] Items;

		[XmlElement("subclass", typeof(HbmSubclass))]
		[XmlElement("joined-subclass", typeof(HbmJoinedSubclass))]
		[XmlElement("union-subclass", typeof(HbmUnionSubclass))]
		public object[] Items1;

		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		public object[] Items2;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string table;

		[XmlAttribute]
		public string schema;

		[XmlAttribute]
		public string view;

		[XmlAttribute("plural-name")]
		public string pluralname;

		[XmlAttribute("discriminator-value")]
		public string discriminatorvalue;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool excluded;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool shared;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmClassApiAccess.Read | HbmClassApiAccess.Create | HbmClassApiAccess.Update | HbmClassApiAccess.Delete)]
		public HbmClassApiAccess apiaccess;

		[XmlAttribute("order-by")]
		public string orderby;

		[XmlAttribute("use-provider-naming")]
		[DefaultValue(false)]
		public bool useprovidernaming;

		public HbmClass()
		{
			mapped = true;
			apiaccess = HbmClassApiAccess.Read | HbmClassApiAccess.Create | HbmClassApiAccess.Update | HbmClassApiAccess.Delete;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmSubclass
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("property", typeof(HbmProperty))]
		[XmlElement("many-to-one", typeof(HbmManyToOne))]
		[XmlElement("one-to-one", typeof(HbmOneToOne))]
		[XmlElement("component", typeof(HbmComponent))]
		[XmlElement("any", typeof(HbmAny))]
		[XmlElement("set", typeof(HbmSet))]
		public object[] Items;

		[XmlElement("subclass")]
		public HbmSubclass[] subclass;

		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		public object[] Items1;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string extends;

		[XmlAttribute("plural-name")]
		public string pluralname;

		[XmlAttribute("discriminator-value")]
		public string discriminatorvalue;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		public HbmSubclass()
		{
			mapped = true;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmJoinedSubclass
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("subselect")]
		public HbmSubselect subselect;

		[XmlElement("key")]
		public HbmKey key;

		[XmlElement("property", typeof(HbmProperty))]
		[XmlElement("many-to-one", typeof(HbmManyToOne))]
		[XmlElement("one-to-one", typeof(HbmOneToOne))]
		[XmlElement("component", typeof(HbmComponent))]
		[XmlElement("any", typeof(HbmAny))]
		[XmlElement("set", typeof(HbmSet))]
		public object[] Items;

		[XmlElement("joined-subclass")]
		public HbmJoinedSubclass[] joinedsubclass;

		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		public object[] Items1;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string extends;

		[XmlAttribute]
		public string table;

		[XmlAttribute]
		public string schema;

		[XmlAttribute]
		public string view;

		[XmlAttribute("plural-name")]
		public string pluralname;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute("use-provider-naming")]
		[DefaultValue(false)]
		public bool useprovidernaming;

		public HbmJoinedSubclass()
		{
			mapped = true;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmUnionSubclass
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("subselect")]
		public HbmSubselect subselect;

		[XmlElement("property", typeof(HbmProperty))]
		[XmlElement("many-to-one", typeof(HbmManyToOne))]
		[XmlElement("one-to-one", typeof(HbmOneToOne))]
		[XmlElement("component", typeof(HbmComponent))]
		[XmlElement("any", typeof(HbmAny))]
		[XmlElement("set", typeof(HbmSet))]
		public object[] Items;

		[XmlElement("union-subclass")]
		public HbmUnionSubclass[] unionsubclass;

		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		public object[] Items1;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string extends;

		[XmlAttribute]
		public string table;

		[XmlAttribute]
		public string schema;

		[XmlAttribute]
		public string view;

		[XmlAttribute("plural-name")]
		public string pluralname;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute("use-provider-naming")]
		[DefaultValue(false)]
		public bool useprovidernaming;

		public HbmUnionSubclass()
		{
			mapped = true;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmExtensionSubclass
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("target")]
		public HbmTarget[] target;

		[XmlElement("property", typeof(HbmProperty))]
		[XmlElement("many-to-one", typeof(HbmManyToOne))]
		[XmlElement("one-to-one", typeof(HbmOneToOne))]
		[XmlElement("component", typeof(HbmComponent))]
		[XmlElement("any", typeof(HbmAny))]
		[XmlElement("set", typeof(HbmSet))]
		public object[] Items;

		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		public object[] Items1;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmTarget
	{
		[XmlAttribute]
		public string name;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmComponent
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("parent")]
		public HbmParent parent;

		[XmlElement("property", typeof(HbmProperty))]
		[XmlElement("many-to-one", typeof(HbmManyToOne))]
		[XmlElement("one-to-one", typeof(HbmOneToOne))]
		[XmlElement("component", typeof(HbmComponent))]
		[XmlElement("any", typeof(HbmAny))]
		[XmlElement("set", typeof(HbmSet))]
		public object[] Items;

		[XmlElement("query", typeof(HbmQuery))]
		[XmlElement("sql-query", typeof(HbmSqlQuery))]
		public object[] Items1;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("class")]
		public string @class;

		[XmlAttribute]
		public string resources;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmParent
	{
		[XmlAttribute]
		public string name;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmCompositeId
	{
		[XmlElement("key-property", typeof(HbmKeyProperty))]
		public object[] Items;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmKeyProperty
	{
		[XmlElement("type")]
		public HbmType type;

		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("type")]
		public string type1;

		[XmlAttribute("column")]
		public string column1;

		[XmlAttribute("api-not-null")]
		[DefaultValue(false)]
		public bool apinotnull;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmKeyProperty()
		{
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmId
	{
		[XmlElement("type")]
		public HbmType type;

		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlElement("generator")]
		public HbmGenerator generator;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("type")]
		public string type1;

		[XmlAttribute("column")]
		public string column1;

		[XmlAttribute("api-not-null")]
		[DefaultValue(false)]
		public bool apinotnull;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmId()
		{
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmGenerator
	{
		[XmlAttribute("class")]
		public string @class;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmDiscriminator
	{
		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		[DefaultValue("String")]
		public string type;

		[XmlAttribute("column")]
		public string column1;

		[XmlAttribute("api-not-null")]
		[DefaultValue(false)]
		public bool apinotnull;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmDiscriminator()
		{
			type = "String";
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmVersion
	{
		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		[DefaultValue("Int32")]
		public string type;

		[XmlAttribute("column")]
		public string column1;

		public HbmVersion()
		{
			type = "Int32";
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmProperty
	{
		[XmlElement("meta")]
		public HbmMeta[] meta;

		[XmlElement("column", typeof(HbmColumn))]
		[XmlElement("formula", typeof(HbmFormula))]
		public object[] Items;

		[XmlElement("type")]
		public HbmType type;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("type")]
		public string type1;

		[XmlAttribute]
		public string column;

		[XmlAttribute]
		public string formula;

		[XmlAttribute("default")]
		public string @default;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool required;

		[XmlAttribute("min-value")]
		public int minvalue;

		[XmlIgnore]
		public bool minvalueSpecified;

		[XmlAttribute("max-value")]
		public int maxvalue;

		[XmlIgnore]
		public bool maxvalueSpecified;

		[XmlAttribute("upper-property-ref")]
		public string upperpropertyref;

		[XmlAttribute("use-provider-naming")]
		[DefaultValue(false)]
		public bool useprovidernaming;

		[XmlAttribute]
		public string handle;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute("api-not-null")]
		[DefaultValue(false)]
		public bool apinotnull;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmProperty()
		{
			mapped = true;
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmColumn
	{
		[XmlElement("details")]
		public HbmDetails[] details;

		[XmlAttribute]
		public string name;

		[XmlAttribute(DataType = "nonNegativeInteger")]
		public string length;

		[XmlAttribute(DataType = "nonNegativeInteger")]
		[DefaultValue("0")]
		public string precision;

		[XmlAttribute(DataType = "nonNegativeInteger")]
		[DefaultValue("0")]
		public string scale;

		[XmlAttribute("not-null")]
		[DefaultValue(false)]
		public bool notnull;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool unique;

		[XmlAttribute("unique-key")]
		public string uniquekey;

		[XmlAttribute]
		public string index;

		[XmlAttribute("sql-type")]
		public string sqltype;

		[XmlAttribute("default")]
		public string @default;

		[XmlAttribute("fixed-length")]
		public bool fixedlength;

		[XmlIgnore]
		public bool fixedlengthSpecified;

		[XmlAttribute]
		public bool unicode;

		[XmlIgnore]
		public bool unicodeSpecified;

		[XmlAttribute("case-sensitive")]
		[DefaultValue(false)]
		public bool casesensitive;

		[XmlAttribute]
		public HbmTimezoneType timezone;

		[XmlIgnore]
		public bool timezoneSpecified;

		[XmlAttribute]
		public HbmAccuracyType accuracy;

		[XmlIgnore]
		public bool accuracySpecified;

		public HbmColumn()
		{
			precision = "0";
			scale = "0";
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmDetails
	{
		[XmlAttribute]
		public HbmProviderType provider;

		[XmlIgnore]
		public bool providerSpecified;

		[XmlAttribute("sql-type")]
		public string sqltype;

		[XmlAttribute("default")]
		public string @default;

		[XmlAttribute]
		public string formula;

		[XmlText]
		public string[] Text;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmFormula
	{
		[XmlText]
		public string[] Text;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmSubselect
	{
		[XmlElement("details")]
		public HbmDetails[] details;

		[XmlText]
		public string[] Text;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmType
	{
		[XmlAttribute]
		public string name;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmTypedef
	{
		[XmlAttribute]
		public string name;

		[XmlAttribute("class")]
		public string @class;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmSet
	{
		[XmlElement("key")]
		public HbmKey key;

		[XmlElement("one-to-many", typeof(HbmOneToMany))]
		[XmlElement("many-to-many", typeof(HbmManyToMany))]
		public object Item;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string table;

		[XmlAttribute]
		public string cascade;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool inverse;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmSet()
		{
			mapped = true;
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmKey
	{
		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute("column")]
		public string column1;

		[XmlAttribute("property-ref")]
		public string propertyref;

		[XmlAttribute("on-delete")]
		[DefaultValue(HbmOndelete.noaction)]
		public HbmOndelete ondelete;

		public HbmKey()
		{
			ondelete = HbmOndelete.noaction;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmOneToMany
	{
		[XmlAttribute("class")]
		public string @class;

		[XmlAttribute("discriminator-property-ref")]
		public string discriminatorpropertyref;

		[XmlAttribute("discriminator-values")]
		public string discriminatorvalues;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmManyToMany
	{
		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute("class")]
		public string @class;

		[XmlAttribute("column")]
		public string column1;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmManyToOne
	{
		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("class")]
		public string @class;

		[XmlAttribute("column")]
		public string column1;

		[XmlAttribute]
		public string formula;

		[XmlAttribute("property-ref")]
		public string propertyref;

		[XmlAttribute]
		public string cascade;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute("on-delete")]
		[DefaultValue(HbmOndelete.noaction)]
		public HbmOndelete ondelete;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmManyToOne()
		{
			mapped = true;
			ondelete = HbmOndelete.noaction;
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmOneToOne
	{
		[XmlElement("formula")]
		public HbmFormula[] formula;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("class")]
		public string @class;

		[XmlAttribute("formula")]
		public string formula1;

		[XmlAttribute("property-ref")]
		public string propertyref;

		[XmlAttribute]
		public string cascade;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool constrained;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool mapped;

		[XmlAttribute("on-delete")]
		[DefaultValue(HbmOndelete.noaction)]
		public HbmOndelete ondelete;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmOneToOne()
		{
			mapped = true;
			ondelete = HbmOndelete.noaction;
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmAny
	{
		[XmlElement("meta-value")]
		public HbmMetaValue[] metavalue;

		[XmlElement("column")]
		public HbmColumn[] column;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("single-row")]
		[DefaultValue(false)]
		public bool singlerow;

		[XmlAttribute("api-access")]
		[DefaultValue(HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange)]
		public HbmPropertyApiAccess apiaccess;

		public HbmAny()
		{
			apiaccess = HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;
		}
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmMetaValue
	{
		[XmlAttribute]
		public string value;

		[XmlAttribute("class")]
		public string @class;

		[XmlAttribute("property-ref")]
		public string propertyref;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmQuery
	{
		[XmlElement("query-param", typeof(HbmQueryParam))]
		[XmlElement("return", typeof(HbmReturn))]
		[XmlElement("return-scalar", typeof(HbmReturnScalar))]
		public object[] Items;

		[XmlText]
		public string[] Text;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("single-row")]
		[DefaultValue(false)]
		public bool singlerow;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmSqlQuery
	{
		[XmlElement("query-param", typeof(HbmQueryParam))]
		[XmlElement("return", typeof(HbmReturn))]
		[XmlElement("return-scalar", typeof(HbmReturnScalar))]
		public object[] Items;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("sql-function-name")]
		public string sqlfunctionname;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmQueryParam
	{
		[XmlAttribute]
		public string name;

		[XmlAttribute]
		public string type;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmReturn
	{
		[XmlAttribute("class")]
		public string @class;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmReturnScalar
	{
		[XmlAttribute]
		public string type;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmEnum
	{
		[XmlElement("value")]
		public HbmValue[] value;

		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool flags;
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "urn:nhibernate-mapping-2.2")]
	public partial class HbmValue
	{
		[XmlAttribute]
		public string id;

		[XmlAttribute]
		public string name;

		[XmlAttribute("value")]
		public int value1;
	}

	/// <summary>
	/// The delete behaviour of a relation. The order matters: of two different values on the ends of a
	/// bidirectional link the lower one wins.
	/// </summary>
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[XmlType(Namespace = "urn:nhibernate-mapping-2.2")]
	public enum HbmOndelete
	{
		[XmlEnum("cascade")]
		cascade,

		[XmlEnum("restrict")]
		@restrict,

		[XmlEnum("set-null")]
		setnull,

		[XmlEnum("no-action")]
		noaction,

		[XmlEnum("client")]
		client,

		[XmlEnum("client-cascade")]
		clientcascade,

		[XmlEnum("client-set-null")]
		clientsetnull,
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[Flags]
	[XmlType(Namespace = "urn:nhibernate-mapping-2.2")]
	public enum HbmPropertyApiAccess
	{
		[XmlEnum("read")]
		Read = 1,

		[XmlEnum("write")]
		Write = 2,

		[XmlEnum("write-on-create")]
		WriteOnCreate = 4,

		[XmlEnum("write-on-change")]
		WriteOnChange = 8,

		[XmlEnum("create-containing-ref")]
		CreateContainingRef = 16,

		[XmlEnum("mutate-containing-ref")]
		MutateContainingRef = 32,

		[XmlEnum("create-nested")]
		CreateNested = 64,

		[XmlEnum("attach")]
		Attach = 128,

		[XmlEnum("detach")]
		Detach = 256,

		[XmlEnum("delete-nested")]
		DeleteNested = 512,

		[XmlEnum("update-nested")]
		UpdateNested = 1024,

		[XmlEnum("add")]
		Add = 2048,

		[XmlEnum("remove")]
		Remove = 4096,

		[XmlEnum("update")]
		Update = 8192,

		[XmlEnum("query")]
		Query = 16384,
	}

	/// <summary>
	/// What the API may do with an entity; no flag (0) means no access.
	/// </summary>
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[Flags]
	[XmlType(Namespace = "urn:nhibernate-mapping-2.2")]
	public enum HbmClassApiAccess
	{
		[XmlEnum("read")]
		Read = 1,

		[XmlEnum("create")]
		Create = 2,

		[XmlEnum("update")]
		Update = 4,

		[XmlEnum("delete")]
		Delete = 8,
	}

	/// <summary>
	/// The database provider a <see cref="HbmDetails"/> entry is for. The providers are numbered from 0 to
	/// <see cref="Oracle"/> without gaps: the code generators keep one slot per value.
	/// </summary>
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[XmlType(Namespace = "urn:nhibernate-mapping-2.2")]
	public enum HbmProviderType
	{
		[XmlEnum("Default")]
		Default = 0,

		[XmlEnum("PostgreSQL")]
		PostgreSQL = Default,

		[XmlEnum("SQLServer")]
		SQLServer = 1,

		[XmlEnum("Oracle")]
		Oracle = 2,
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[XmlType(Namespace = "urn:nhibernate-mapping-2.2")]
	public enum HbmTimezoneType
	{
		[XmlEnum("unspecified")]
		Unspecified,

		[XmlEnum("utc")]
		Utc,

		[XmlEnum("local")]
		Local,
	}

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[XmlType(Namespace = "urn:nhibernate-mapping-2.2")]
	public enum HbmAccuracyType
	{
		[XmlEnum("default")]
		Default,

		[XmlEnum("seconds")]
		Seconds,

		[XmlEnum("milliseconds")]
		Milliseconds,

		[XmlEnum("microseconds")]
		Microseconds,
	}
}
