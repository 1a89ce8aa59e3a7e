using System;

namespace Briraria.Platform.Metadata.TextFormatter
{
	/// <summary>
	/// English plural forms of entity names.
	/// </summary>
	public static class Inflector
	{
		/// <summary>
		/// Whether <see cref="MakePlural"/> changes words; off, it returns them as they are.
		/// </summary>
		public static bool EnableInflection { get; set; }

		/// <summary>
		/// "Order" gives "Orders", "Category" gives "Categories", "Box" gives "Boxes".
		/// </summary>
		public static string MakePlural(string word)
		{
			if (!EnableInflection || string.IsNullOrEmpty(word))
			{
				return word;
			}
			if (word.Length > 1 && word.EndsWith("y", StringComparison.OrdinalIgnoreCase) && "aeiouAEIOU".IndexOf(word[word.Length - 2]) < 0)
			{
				return word.Substring(0, word.Length - 1) + "ies";
			}
			foreach (var ending in new[] { "s", "x", "z", "ch", "sh" })
			{
				if (word.EndsWith(ending, StringComparison.OrdinalIgnoreCase))
				{
					return word + "es";
				}
			}
			return word + "s";
		}
	}
}
