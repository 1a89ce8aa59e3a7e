/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace Briraria.Platform.GraphQL.Exceptions
{
	public class CustomCodeException : Exception
	{
		public CustomCodeException(string message) : base(message)
		{
		}
	}

}
