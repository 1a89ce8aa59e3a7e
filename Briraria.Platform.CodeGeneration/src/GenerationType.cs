using System;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// What a generator makes from an additional file (the GenerationType item metadata, e.g.
	/// "Interfaces|Classes|Context"). The names are parsed from that option, so they must stay.
	/// </summary>
	[Flags]
	public enum GenerationType
	{
		NotSpecified = 0,
		Interfaces = 1,
		Classes = 2,
		Context = 4,
		Resolvers = 8,
		Filters = 16,
		Resources = 32,
	}
}
