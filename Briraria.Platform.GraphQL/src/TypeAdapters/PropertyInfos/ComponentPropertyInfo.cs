/*
 * Describes a Hibernate component property: the component mapping lives in the shared
 * PropertyMapping slot, the component's full class name is resolved once from the owner's
 * namespace, and nullability comes from the attached component class adapter.
 */
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    /// <summary>
    /// Класс компонента хибернейта
    /// </summary>
    public class ComponentPropertyInfo : EntityBasePropertyInfo
    {
        public HbmComponent Raw
        {
            get => (HbmComponent)PropertyMapping;
            set => PropertyMapping = value;
        }
        public string FullClassName { get; private set; }
        public ComponentClassAdapter ComponentClass { get; set; }

        /// <summary>
        /// ComponentClass must be assigned before this is read, because a null adapter here raises
        /// a NullReferenceException.
        /// </summary>
        public override bool IsApiNullable => ComponentClass.IsApiNullable;

        public ComponentPropertyInfo(HbmComponent hbmComponent, IHasApiProperties owner) : base(owner, hbmComponent)
        {
            FullClassName = MetadataNaming.GetTypeFullName(owner.Namespace, hbmComponent.Class);
        }
    }
}
