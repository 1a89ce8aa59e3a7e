using System;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.Metadata;
using JetBrains.Annotations;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    /// <summary>
    /// Базовый класс информации о свойстве сущности хибернейта
    /// </summary>
    [PublicAPI]
    public abstract class EntityBasePropertyInfo
    {
        public IHasApiProperties Owner { get; private set; }

        /// <summary>
        /// Properties are nullable in the API unless a subclass says otherwise.
        /// </summary>
        public virtual bool IsApiNullable => true;

        /// <summary>
        /// Пространство имен этого свойства
        /// </summary>
        public string Namespace => Owner.Namespace;


        /// <summary>
        /// Имя свойства
        /// </summary>
        public virtual string Name => PropertyMapping?.Name;

        /// <summary>
        /// Путь к поданные
        /// </summary>
        public string PKTypePropertyName => Name;

        /// <summary>
        /// Участвует ли свойство в API.
        /// </summary>
        public virtual HbmPropertyApiAccess ApiAccess => HbmPropertyApiAccess.Read | HbmPropertyApiAccess.Write | HbmPropertyApiAccess.WriteOnCreate | HbmPropertyApiAccess.WriteOnChange;

        public IEntityPropertyMapping PropertyMapping { get; set; }

        [Obsolete]
        /// <summary>
        /// Признак того, что в API участвует чтение
        /// </summary>
        public virtual bool CanRead => ApiAccess.HasFlag(HbmPropertyApiAccess.Read);

        /// <summary>
        /// Признак того, что в API можно создавать объекты, имея это свойство среди прочих свойств создаваемого типа в запросе
        /// </summary>
        /// <remarks>
        /// Свойство остается только для того, чтобы поддерживать старый атрибут HbmProperty.apiaccess - "can-create".
        /// </remarks>
        [Obsolete]
        public virtual bool CanCreate => ApiAccess.HasFlag(HbmPropertyApiAccess.WriteOnCreate) || ApiAccess.HasFlag(HbmPropertyApiAccess.Write);

        /// <summary>
        /// Признак того, что в API можно изменять: на изменения, удаления, user-related изменения.
        /// </summary>
        [Obsolete]
        public virtual bool CanChange => ApiAccess.HasFlag(HbmPropertyApiAccess.WriteOnChange) || ApiAccess.HasFlag(HbmPropertyApiAccess.Write);


        /// <summary>
        /// Признак того, что в API можно создать связь, имея это свойство среди прочих свойств задаваемого при создании типа.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanCreate) и при этом создание задается просто созданием (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: create="0" OR createLink="create..."(по умолчанию)
        /// </remarks>
        [Obsolete]
        public virtual bool CanCreateLinkToCreateContainer => CanCreate;

        /// <summary>
        /// Признак того, что в API можно создать связь между сущностями, имея это свойство среди прочих свойств изменяемого типа.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanChange) и при этом обновление задается просто обновлением (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: create="0" OR createLink="create..."(по умолчанию) OR createLink="update..."
        /// </remarks>
        [Obsolete]
        public virtual bool CanCreateLinkToMutateContainer => CanChange;

        /// <summary>
        /// Признак того, что в API можно создать связь, имея это свойство у типа, к которому создается связь.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanCreate) и при этом создание задается просто созданием (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: create="0" OR createLink="create..."(по умолчанию)
        /// </remarks>
        [Obsolete]
        public virtual bool CanAttachLinkToCreateContainer => CanCreate;

        /// <summary>
        /// Признак того, что в API можно создать связь между сущностями, имея это свойство у типа, к которому создается связь.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanChange) и при этом обновление задается просто обновлением (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: create="0" OR createLink="create..."(по умолчанию) OR createLink="update..."
        /// </remarks>
        [Obsolete]
        public virtual bool CanAttachLinkToMutateContainer => CanChange;


        /// <summary>
        /// Признак того, что в API можно удалить связь между сущностями.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanChange) и при этом обновление задается просто обновлением (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: delete="0" OR deleteLink="delete..."(по умолчанию) OR deleteLink="update..."
        /// </remarks>
        [Obsolete]
        public virtual bool CanDeleteLink => CanChange;

        /// <summary>
        /// Признак того, что в API можно разорвать связь между сущностями.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanChange) и при этом обновление задается просто обновлением (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: delete="0" OR deleteLink="detach..."(по умолчанию) OR deleteLink="update..."
        /// </remarks>
        [Obsolete]
        public virtual bool CanDetachLink => CanChange;

        /// <summary>
        /// Признак того, что в API можно связывать сущности, имея это свойство среди прочих свойств удаляемого типа.
        /// И что свойство разрешено для записи.
        /// </summary>
        /// <remarks>
        /// Аккумулирует разные варианты, что само свойство разрешено для записи:
        /// 1) по атрибуту apiaccess (CanChange) и при этом обновление задается просто обновлением (при отсутствии атрибута выбыти-подобных).
        /// 2) По link-атрибутам: update="0" OR updateLink="delete..."(по умолчанию) OR updateLink="attach..."
        /// </remarks>
        [Obsolete]
        public virtual bool CanUpdateLink => CanChange;

        /// <summary>
        /// Same value as CanCreate.
        /// </summary>
        [Obsolete]
        public virtual bool FieldIsCreating => CanCreate;

        /// <summary>
        /// Same value as CanChange.
        /// </summary>
        [Obsolete]
        public virtual bool FieldIsUpdating => CanChange;

        /// <summary>
        /// Имя типа владельца этого свойства
        /// </summary>
        public string EntityOrExtensionName => Owner.Name;

        /// <summary>
        /// Полное имя типа владельца этого свойства
        /// </summary>
        public string EntityOrExtensionFullName => Owner.FullName;

        /// <summary>
        /// Полное имя класса интерфейса, описывающего сущность.
        /// </summary>
        public string CSInterfaceFullName => Owner.CSInterfaceFullName;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner">Владелец свойства</param>
        /// <param name="propertyMapping">Свойство хибернейта</param>
        public EntityBasePropertyInfo(IHasApiProperties owner, IEntityPropertyMapping propertyMapping = null)
        {
            // Fields are assigned before the null check, but a null owner still throws, so no
            // instance with a null Owner is ever returned.
            Owner = owner;
            PropertyMapping = propertyMapping;
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// Exact, case-sensitive comparison with Name.
        /// </summary>
        public bool MatchesLinkedPropertyName(string linkedPropertyName) =>
            linkedPropertyName == Name;

        /// <summary>
        /// Does nothing for properties that link to no entity; link types override it.
        /// </summary>
        public virtual void EnsureLinkedEntity(TypesRegistry registry)
        {
        }

        /// <summary>
        /// Сборка имени класса свойства с пространством имен типа-владельца
        /// </summary>
        public string GetCSInterfaceName(ITypePartAdapter typeWithCurrentNamespace) =>
        Owner.CSInterfaceName.ConsiderNamespace(typeWithCurrentNamespace, Owner);

        /// <summary>
        /// Throws if Owner has no Name; intended for debugging output.
        /// </summary>
        public override string ToString() => Name + ", owner: " + Owner.Name;
    }
}
