/*
 * Base adapter for mapped types that carry API properties, keys and full-text groups. It holds a
 * primary key plus alternative keys created on demand from property names, and it resolves
 * database column names to key or Hibernate properties. The Ensure… passes walk ApiProperties and
 * hand key and foreign-key setup to each reference property kind. Those passes need ApiProperties
 * to be non-null, which EnsurePropertiesAndFTGroupsDeep guarantees before the base implementation
 * runs. Base types are reached recursively through the abstract BaseType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using JetBrains.Annotations;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    /// <summary>
    /// Базовый вид класса хибернейта с описанными в нем свойствами хибера, структур и returns-запросов (возможно и без API)
    /// </summary>
    [PublicAPI]
    public abstract class TypeWithPropertiesAdapter : TypePartAdapter,
        Interfaces.ITypeWithPropertiesAdapter,
        Interfaces.IHasApiProperties
    {
        /// <summary>
        /// The list starts empty and grows only through EnsureAlternativePKFor, which reuses an
        /// existing entry whose field matches the requested name.
        /// </summary>
        public List<AltPKInfo> AlternativePKs { get; protected set; } = [];

        /// <summary>
        /// Признак того, что участвует в мутациях. Сделано иначе, чем IsView, потому что на данный момент не все алгоритмы работают по этому признаку (есть дубли в illegalClasses)
        /// </summary>
        public abstract bool ParticipatesInMutations { get; }

        /// <summary>
        /// Это view, т.е. тип без мутаций.
        /// </summary>
        public virtual bool IsView { get; }

        /// <summary>
        /// Первичный ключ, может быть как простым, так и составным.
        /// Хранит PK. У класса хибера может быть только один PK
        /// </summary>
        public BasePKInfo PK { get; protected set; }

        /// <summary>
        /// Признак наличия PK. У класса хибера может быть только один PK
        /// </summary>
        public bool HasPK => PK?.Properties.Count > 0;

        /// <summary>
        /// Stays null until it is assigned or EnsurePropertiesAndFTGroupsDeep replaces the null
        /// with an empty list. While it is null, CheckInitialized throws.
        /// </summary>
        public virtual List<EntityBasePropertyInfo> ApiPropertiesIncludingBase { get; protected set; }

        /// <summary>
        /// Группы свойств для полнотекстового поиска в GraphQL, включая FTGroups базового типа, т.в. он хибернейта может образовывать иерархию
        /// </summary>
        public virtual List<FTGroupInfo> FTGroupsIncludingBase { get; protected set; }
        /// <summary>
        /// Перечень ключей, включая первый
        /// </summary>
        public IEnumerable<BasePKInfo> AllPKs
        {
            // The primary key comes first when it is set, followed by the alternative keys in
            // insertion order. The sequence is lazy, so keys added later appear on the next
            // enumeration.
            get
            {
                if (PK != null) yield return PK;
                foreach (var pk in AlternativePKs)
                    yield return pk;
            }
        }
        public override bool SupportsName => true;

        public override bool SupportsCSInterface => true;

        /// <summary>
        /// Имя множественное число(не для всех классов используется)
        /// </summary>
        public virtual string PluralName => null;

        /// <summary>
        /// Имя интерфейса контекста данных
        /// </summary>
        public CSTypeInfo DataContextInterface { get; set; }

        /// <summary>
        /// Участвует ли этот класс в полнотекстовом поиске
        /// </summary>
        public bool SupportsFullText
        {
            // Checks run in order: any primary-key property with full text, then any simple API
            // property including base ones, then at least one full-text group. For example, with
            // no full-text fields but one group, the result is true. CheckInitialized runs first,
            // so missing lists raise ArgumentNullException.
            get
            {
                var result = false;
                CheckInitialized();
                if (PK != null)
                    result = PK.Properties
                        .Any(p => p.SupportsFullText);
                if (!result)
                {
                    result = ApiPropertiesIncludingBase
                        .OfType<EntitySimplePropertyInfo>()
                        .Any(p => p.SupportsFullText);
                }
                if (!result && FTGroupsIncludingBase.Count > 0)
                    result = true;
                return result;
            }
        }

        public abstract bool LoadsFromDbSeparately { get; }

        /// <summary>
        /// Признак того, что поддерживается множественное имя
        /// </summary>
        public abstract bool SupportsPluralName { get; }

        /// <summary>
        /// Признак того, что сущность имеет маппинг
        /// </summary>
        public virtual bool Mapped => true;

        public virtual bool Excluded => false;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public TypeWithPropertiesAdapter(HbmMapping relatedMapping) : base(relatedMapping)
        {
        }

        /// <summary>
        /// Имя конфигурации загрузчика. DataLoader позволяет делать пакетную оптимизацию в выполнении запросов.
        /// </summary>
        public List<string> DataLoaderConfigNames { get; set; } = [];

        public List<ExtensionAdapter> Extensions { get; private set; } = [];
        /// <summary>
        /// Вычисление свойств, требуемых на этапе конструктора.
        /// </summary>
        protected override void CalculatePropertiesOnCreating()
        {
            base.CalculatePropertiesOnCreating();
            // A type that supports plural names must have a PluralName value, otherwise schema
            // building fails with BuildSchemaException. Overrides of PluralName must therefore
            // work at this point.
            if (SupportsPluralName && !PluralName.HasValue())
                throw new BuildSchemaException(
                    Resources.PluralNameNotSet.F(Name));
        }

        public override void
            EnsurePropertiesAndFTGroupsDeep(TypesRegistry registry)
        {
            // Only null lists are replaced, so existing contents survive. Both lists are non-null
            // before the base pass runs and before the later passes iterate them.
            if (ApiProperties == null)
            {
                ApiProperties = [];
            }
            if (ApiPropertiesIncludingBase == null)
            {
                ApiPropertiesIncludingBase = [];
            }
            base.EnsurePropertiesAndFTGroupsDeep(registry);
        }

        /// <summary>
        /// Lookup order: an existing alternative key whose field matches the name, then a Hibernate
        /// property among the properties including base ones, then a primary-key property. A new
        /// key is stored and returned, and no match throws. For example, two calls with "Code"
        /// yield the same instance.
        /// </summary>
        public AltPKInfo EnsureAlternativePKFor(string altPKPropertyName)
        {
            var result = AlternativePKs
            .FirstOrDefault(pk =>
                pk.Field.MatchesLinkedPropertyName(altPKPropertyName));
            if (result != null)
                return result;

            var property = ApiPropertiesIncludingBase
                .OfType<EntityHbmPropertyInfo>()
                .FirstOrDefault(p =>
                    p.MatchesLinkedPropertyName(altPKPropertyName));
            if (property != null)
            {
                result = new AltPKInfo(property, this);
            }
            else
            {
                // Primary-key fields are searched only when no Hibernate property has that name,
                // so a key field can also serve as an alternative key.
                var pkProperty = PK?.Properties.FirstOrDefault(f =>
                    f.MatchesLinkedPropertyName(altPKPropertyName));
                if (pkProperty != null)
                {
                    result = new AltPKInfo(pkProperty, this);
                }
            }

            if (result != null)
            {
                AlternativePKs.Add(result);
            }
            else
            {
                throw new BuildSchemaException(
                    Resources.AltKeyPropertyNotFound);
            }

            return result;
        }

        /// <summary>
        /// Covers only this type's own ApiProperties. A set asks for an alternative key on this
        /// type, while many-to-one and one-to-one properties ask for one on their linked entity.
        /// Other kinds are skipped.
        /// </summary>
        public void FindAndEnsureAlternativePKs()
        {
            foreach (var apiProperty in ApiProperties)
            {
                switch (apiProperty)
                {
                    //Handle all reference properties
                    case EntitySetInfo setInfo:
                        setInfo.EnsureCurrentEntityAlternativePK(this);
                        break;
                    case EntityManyToOneInfo mtoInfo:
                        mtoInfo.EnsureLinkedEntityAlternativePK();
                        break;
                    case EntityOneToOneInfo otoInfo:
                        otoInfo.EnsureLinkedEntityAlternativePK();
                        break;
                }
            }

        }

        /// <summary>
        /// Passes this type as the owner, so each reference property can resolve its foreign-key
        /// fields or used key against it.
        /// </summary>
        public void EnsureXToOneUsedKeysAndFKProps()
        {
            foreach (var apiProperty in ApiProperties)
            {
                switch (apiProperty)
                {
                    //Handle all reference properties
                    case EntityManyToOneInfo mtoInfo:
                        mtoInfo.EnsureFKproperties(this);
                        break;
                    case EntityManyToAnyInfo anyInfo:
                        anyInfo.EnsureFKAndDiscriminatorProperties(this);
                        break;
                    case EntityOneToOneInfo otoInfo:
                        otoInfo.EnsureUsedKey(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Only one-to-one properties take part, and each resolves the key used on its linked
        /// entity.
        /// </summary>
        public void EnsureOneToOneLinkedEntityUsedKey()
        {
            foreach (var apiProperty in ApiProperties)
            {
                if (apiProperty is EntityOneToOneInfo otoInfo)
                {
                    otoInfo.EnsureLinkedEntityUsedKey(this);
                }
            }

        }

        /// <summary>
        /// Returns one property per column, in input order, and an empty input gives an empty list.
        /// Primary-key fields win over Hibernate properties for the same column. An unmatched
        /// column throws with the column and type names.
        /// </summary>
        public List<EntitySimplePropertyInfo> GetPropertiesFor(
            IEnumerable<string> columnNames)
        {
            var result = new List<EntitySimplePropertyInfo>();
            foreach (var columnName in columnNames)
            {
                var pkProperty = PK?.Properties.FirstOrDefault(f =>
                    f.MatchesLinkedColumnName(columnName));

                if (pkProperty != null)
                {
                    result.Add(pkProperty);
                    continue;
                }

                var hbmApiProperty = ApiPropertiesIncludingBase
                    .OfType<EntityHbmPropertyInfo>()
                    .FirstOrDefault(p =>
                        p.MatchesLinkedColumnName(columnName));

                if (hbmApiProperty != null)
                {
                    result.Add(hbmApiProperty);
                }
                else
                {
                    throw new BuildSchemaException(
                        Resources.PropertyOrKeyNotFoundForColumn.F(columnName,
                            FullName));
                }
            }
            return result;
        }

        public EntitySimplePropertyInfo GetPropertyFor(string columnName)
        {
            // First never fails here, because GetPropertiesFor returns exactly one entry per
            // column or throws.
            return GetPropertiesFor(new[] { columnName }).First();
        }

        public void RegisterDataLoaderConfigName(
            string dataLoaderConfigName,
            bool skipIfExists = false)
        {
            // When skipIfExists is true, a known name returns silently. When it is false, a
            // duplicate throws, so registering "x" twice fails on the second call. New names are
            // appended.
            if (skipIfExists && DataLoaderConfigNames.Contains(dataLoaderConfigName))
                return;

            if (DataLoaderConfigNames.Contains(dataLoaderConfigName))
            {
                if (skipIfExists)
                    return;

                throw new BuildSchemaException(
                        Resources.LoaderNameAlreadyExists.F(dataLoaderConfigName,
                            Name));
            }

            DataLoaderConfigNames.Add(dataLoaderConfigName);
        }

        /// <summary>
        /// Yields the nearest base first and walks upward. For example, if C extends B and B
        /// extends A, then C.GetBaseTypes(false) yields B and then A, and passing true puts C
        /// before them.
        /// </summary>
        public IEnumerable<TypeWithPropertiesAdapter> GetBaseTypes(
            bool includeCurrent)
        {
            if (includeCurrent)
                yield return this;
            if (BaseType != null)
                foreach (var baseType in BaseType.GetBaseTypes(true))
                    yield return baseType;
        }


        public abstract TypeWithPropertiesAdapter BaseType { get; }
        public abstract IEnumerable<TypeWithPropertiesAdapter> DerivedTypes { get; }

        /// <summary>
        /// ApiPropertiesIncludingBase is checked first, and the exception names whichever list is
        /// still null.
        /// </summary>
        public void CheckInitialized()
        {
            if (ApiPropertiesIncludingBase == null)
                throw new ArgumentNullException(nameof(ApiPropertiesIncludingBase));
            if (FTGroupsIncludingBase == null)
                throw new ArgumentNullException(nameof(FTGroupsIncludingBase));
        }
    }
}
