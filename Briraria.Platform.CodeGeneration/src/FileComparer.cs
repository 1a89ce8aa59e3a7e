/*
 * Compares file paths by content: files are equal when their names match case-sensitively and the
 * MD5 hashes of their bytes match. The hash code uses only the file name, so same-named files in
 * different folders hash alike.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Сравнение файлов.
	///  1. Файлы равны, если имена и MD5 хэши равны.
	///  2. Хэшкод файла - хэшкод имени без учета пути.
	/// </summary>
	public sealed class FileComparer : IEqualityComparer<string>
	{
		public static readonly FileComparer Default = new FileComparer();

		private FileComparer()
		{
		}

		public bool Equals(string? x, string? y)
		{
			var fileName1 = Path.GetFileName(x);
			var fileName2 = Path.GetFileName(y);
			if (string.Equals(fileName1, fileName2))
			{
				// Files are read only after their names match, so files with different names are
				// never opened.
				using var md5 = MD5.Create();
				var hash1 = ComputeHash(md5, x);
				var hash2 = ComputeHash(md5, y);

				return hash1.SequenceEqual(hash2);
			}

			return false;
		}

		public int GetHashCode(string? obj)
		{
			if (string.IsNullOrWhiteSpace(obj))
				return 0;

			return Path.GetFileName(obj).GetHashCode();
		}

		private static IEnumerable<byte> ComputeHash(HashAlgorithm algorithm, string path)
		{
			return algorithm.ComputeHash(File.ReadAllBytes(path));
		}
	}
}
