using System.Collections.Generic;

namespace Briraria.Platform.Metadata.ComponentModel
{
	/// <summary>
	/// A scalar property: property, id, key-property, discriminator or version.
	/// </summary>
	public interface IProperty : ILeaf, ITypeMapping
	{
		bool ApiNotNull { get; set; }

		/// <summary>
		/// The columns of the property; a property without a column has one column without a name.
		/// </summary>
		IEnumerable<HbmColumn> Columns { get; }

		string Default { get; }

		string Formula { get; }

		bool Mapped { get; }

		int? MaxValue { get; }

		int? MinValue { get; }

		bool Required { get; }

		HbmType Type { get; }

		string UpperPropertyRef { get; }

		bool UseProviderNaming { get; }
	}
}
