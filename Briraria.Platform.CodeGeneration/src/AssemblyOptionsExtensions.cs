/*
 * Treats an assembly whose name ends in ".resources" as a resource satellite assembly and works
 * out the one locale its resx sources share.
 */
using System;
using System.Linq;

namespace Briraria.Platform.CodeGeneration
{
	public static class AssemblyOptionsExtensions
	{
		/// <summary>
		/// Сборка является надсборкой для resx-файлов другой сборки, например "MyAssembly.Resources.resources"
		/// с resx файлами: MyAssembly.ru.resx MyAssembly.en.resx
		/// </summary>
		public static bool IsResourceSatelliteAssembly(this AssemblyOptions assemblyOptions, out string? locale)
		{
			locale = null;
			if (assemblyOptions.AssemblyName.EndsWith(".resources"))
			{
				// With no sources, the locale falls back to the two-letter language code of the
				// current thread culture.
				if (!assemblyOptions.Sources.Any())
				{
					locale = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
					return true;
				}

				var locales = assemblyOptions.Sources
					.Select(s => new AdditionalTextEx(s.Path))
					.Select(at => at.Locale())
					.ToArray();
				// A source with no readable locale yields null, which counts as its own value, so
				// mixing it with "ru" throws, while all-null sources return true with a null
				// locale.
				if (locales.Distinct().Count() != 1)
					throw new ArgumentOutOfRangeException($"Resx files of satellite assembly {assemblyOptions.AssemblyName} have different locales.");
				locale = locales[0];
				return true;
			}

			return false;
		}
	}
}
