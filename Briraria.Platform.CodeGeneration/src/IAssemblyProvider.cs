using System.IO;
using System.Reflection;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Loads the assemblies that the runner builds; handed in by the runner's caller.
	/// </summary>
	public interface IAssemblyProvider
	{
		/// <summary>
		/// Returns a provider that loads into a separate assembly context when <paramref name="value"/> is true
		/// (used for satellite resource assemblies).
		/// </summary>
		IAssemblyProvider UseAssemblyContext(bool value);

		/// <summary>
		/// Deletes the builds of <paramref name="assemblyFileName"/> in <paramref name="assemblyFolder"/>
		/// other than the one in <paramref name="currentHashFolder"/>.
		/// </summary>
		void DeleteObsoleteAssemblies(DirectoryInfo assemblyFolder, DirectoryInfo currentHashFolder, string assemblyFileName);

		/// <summary>
		/// Loads the assembly from <paramref name="path"/>.
		/// </summary>
		Assembly LoadAssemblyFrom(string path);
	}
}
