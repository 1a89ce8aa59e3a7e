using System;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A mapping that the code cannot be generated from.
	/// </summary>
	public class MappingException : Exception
	{
		public MappingException(string message)
			: base(message)
		{
		}
	}
}
