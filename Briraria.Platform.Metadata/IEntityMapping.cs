using System.Collections.Generic;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// An entity: class, subclass, joined-subclass, union-subclass or extension-subclass.
	/// </summary>
	public interface IEntityMapping : IComposite, IDecoratable, IPropertiesContainerMapping
	{
		HbmClassApiAccess ApiAccess { get; }

		/// <summary>
		/// The entity this one derives from: the "extends" attribute or, for a nested subclass without
		/// it, the enclosing entity; null for a class.
		/// </summary>
		string Extends { get; }

		IEnumerable<HbmQuery> HqlQueries { get; }

		bool Mapped { get; }

		/// <summary>
		/// "Property [Asc|Desc], ...".
		/// </summary>
		string OrderBy { get; }

		string PluralName { get; }

		string Schema { get; }

		bool Shared { get; }

		string Table { get; }

		bool UseProviderNaming { get; }

		string View { get; }
	}
}
