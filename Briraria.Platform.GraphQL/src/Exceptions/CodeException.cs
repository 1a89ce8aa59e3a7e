/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace Briraria.Platform.GraphQL.Exceptions
{
	public class CodeException : Exception
	{
		public CodeException(string message) : base(message)
		{
		}
	}

}
