/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace Briraria.Platform.GraphQL.Exceptions
{
	public class MutationException : Exception
	{
		public MutationException(string message) : base(message)
		{

		}
	}
}
