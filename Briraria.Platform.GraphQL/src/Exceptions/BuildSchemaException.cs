/*
 * Exception carrying only a message; HbmExtensions throws it for unsupported set relations.
 */
using System;

namespace Briraria.Platform.GraphQL.Exceptions
{
	public class BuildSchemaException : Exception
	{
		public BuildSchemaException(string message) : base(message)
		{
		}
	}

}
