using System.Collections.Generic;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Stands in for Stack&lt;T&gt;.TryPeek, which .NET Standard 2.0 lacks.
	/// </summary>
	internal static class StackExtensions
	{
		public static bool TryPeek<T>(this Stack<T> stack, out T result)
		{
			if (stack.Count == 0)
			{
				result = default;
				return false;
			}

			result = stack.Peek();
			return true;
		}
	}
}
