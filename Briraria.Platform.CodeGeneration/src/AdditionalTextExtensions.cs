/*
 * Derives a culture suffix from the last dot-separated segment of a .resx file name, returning
 * null when none fits.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration
{
	public static class AdditionalTextExtensions
	{
		public static string? Locale(this AdditionalText additionalText)
		{
			if (!String.Equals(".resx", Path.GetExtension(additionalText.Path), StringComparison.InvariantCultureIgnoreCase))
				return null;
			var fileName = Path.GetFileNameWithoutExtension(additionalText.Path);
			if (!fileName.Contains('.'))
				return null;
			var extensions = fileName.Split('.');
			var locale = extensions.Last();
			// Only the last segment counts: "Strings.ru.resx" gives "ru", while "App.Strings.resx"
			// gives "Strings", which is seven characters long, so the result is null.
			return locale.Length is >= 2 and <= 3 ? locale : null;
		}
	}
}
