/*
 * Treats metadata references as equal when their display strings share a file name without
 * extension, compared case-sensitively, so "a/Foo.dll" and "b/Foo.dll" match.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration
{
	public class MetadataReferenceComparer : IEqualityComparer<MetadataReference>
	{
		public static readonly MetadataReferenceComparer Default = new MetadataReferenceComparer();
		private MetadataReferenceComparer() { }

		public bool Equals(MetadataReference? x, MetadataReference? y)
		{
			string display1 = Path.GetFileNameWithoutExtension(x.Display);
			string display2 = Path.GetFileNameWithoutExtension(y.Display);
			return string.Equals(display1, display2);
		}

		public int GetHashCode(MetadataReference obj)
		{
			// Null, empty or blank display strings all hash to 0.
			if(string.IsNullOrWhiteSpace(obj.Display))
				return 0;

			return Path.GetFileNameWithoutExtension(obj.Display).GetHashCode();
		}
	}
}
