using System;

namespace Briraria.Platform.Metadata
{
	public static class ObjectExtension
	{
		/// <summary>
		/// Runs the action on the value and returns the value, for chained initialisation.
		/// </summary>
		public static T Self<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
