using System.Collections.Generic;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A node with formula elements.
	/// </summary>
	public interface IFormulasMapping
	{
		IEnumerable<HbmFormula> Formulas { get; }
	}
}
