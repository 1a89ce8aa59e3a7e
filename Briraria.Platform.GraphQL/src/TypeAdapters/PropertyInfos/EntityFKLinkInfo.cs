using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    /// <summary>
    /// Класс, который представляет информацию о свойстве внешнего ключа сущности хибернейта
    /// </summary>
    public abstract class EntityFKLinkInfo : EntityBasePropertyInfo, IReferenceEntity
    {
        /// <summary>
        /// Сущность, с которой выполняется связь
        /// </summary>
        public EntityAdapter LinkedEntity { get; protected set; }

        /// <summary>
        /// Свойство, задающее ссылку
        /// </summary>
        public string PropertyRefName { get; protected set; }

        /// <summary>
        /// The key on the linked entity that the link points to; set by the link subclasses.
        /// </summary>
        public BasePKInfo LinkedEntityUsedKey { get; protected set; }

        protected EntityFKLinkInfo(IHasApiProperties owner,
            IEntityPropertyMapping propertyMapping) : base(owner, propertyMapping)
        {
        }


        /// <summary>
        /// Resolves only once; later calls keep the first linked entity.
        /// </summary>
        public override void EnsureLinkedEntity(TypesRegistry registry)
        {
            if (LinkedEntity == null)
                SetLinkedEntity(registry);
        }

        protected abstract void SetLinkedEntity(TypesRegistry registry);
    }
}
