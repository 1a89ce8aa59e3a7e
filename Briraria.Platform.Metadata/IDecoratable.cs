using System.Collections.Generic;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A node with meta elements.
	/// </summary>
	public interface IDecoratable
	{
		/// <summary>
		/// The meta elements by attribute name, e.g. "implements".
		/// </summary>
		IDictionary<string, MetaAttribute> MappedMetaData { get; }
	}
}
