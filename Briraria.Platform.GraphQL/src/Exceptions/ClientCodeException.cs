/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace Briraria.Platform.GraphQL.Exceptions
{
	public class ClientCodeException : Exception
	{
		public ClientCodeException(string message) : base(message)
		{
		}
	}

}
