/*
 * Builds a throwaway global packages folder holding one package with three content files and a
 * .nuspec that lists them. It points NUGET_PACKAGES at that folder and checks that GetContentFiles
 * returns, as full paths, only the listed files with the requested suffix, and that it throws when
 * the version folder is absent.
 */
using System;
using System.IO;
using Briraria.Platform.Common.NuGet;
using Xunit;

namespace Backend.Tests.Common
{
	/// <summary>
	/// Job: mapping files taken from a NuGet package in the global packages folder.
	/// </summary>
	public class ContentFilesProviderTests
	{
		[Fact]
		public void GetContentFiles_ReturnsTheListedMappingFiles_AndFailsOnAMissingVersion()
		{
			var root = Path.Combine(Path.GetTempPath(), "pkgs-" + Guid.NewGuid().ToString("N"));
			// The package folder uses the lower-cased id, while the call below passes
			// "Shop.Model".
			var version = Path.Combine(root, "shop.model", "1.2.0");
			var content = Path.Combine(version, "contentFiles", "any", "any");
			Directory.CreateDirectory(content);
			foreach (var file in new[] { "Shop.hbm.xml", "Shop.tour.hbm.xml", "readme.txt" })
			{
				File.WriteAllText(Path.Combine(content, file), "x");
			}
			// readme.txt is listed between the two mapping files, so the suffix filter has to drop
			// a listed file.
			File.WriteAllText(Path.Combine(version, "shop.model.nuspec"), @"<?xml version=""1.0""?>
<package xmlns=""http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd"">
  <metadata>
    <id>Shop.Model</id>
    <version>1.2.0</version>
    <authors>a</authors>
    <description>d</description>
    <contentFiles>
      <files include=""any/any/Shop.hbm.xml"" buildAction=""None"" />
      <files include=""any/any/readme.txt"" buildAction=""None"" />
      <files include=""any/any/Shop.tour.hbm.xml"" buildAction=""None"" />
    </contentFiles>
  </metadata>
</package>");
			Environment.SetEnvironmentVariable("NUGET_PACKAGES", root);

			var files = "Shop.Model".GetContentFiles("1.2.0", ".hbm.xml");

			Assert.Equal(new[] { Path.Combine(content, "Shop.hbm.xml"), Path.Combine(content, "Shop.tour.hbm.xml") }, files);
			// No 9.9.9 folder exists under the package, so the lookup fails with
			// DirectoryNotFoundException.
			Assert.Throws<DirectoryNotFoundException>(() => "Shop.Model".GetContentFiles("9.9.9", ".hbm.xml"));
		}
	}
}
