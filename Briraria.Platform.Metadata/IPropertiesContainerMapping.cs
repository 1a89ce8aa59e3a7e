using System.Collections.Generic;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// An entity or component with members.
	/// </summary>
	public interface IPropertiesContainerMapping
	{
		/// <summary>
		/// The members declared by the node itself (no id, discriminator, version, query or subclass).
		/// </summary>
		IEnumerable<IEntityPropertyMapping> Properties { get; }
	}
}
