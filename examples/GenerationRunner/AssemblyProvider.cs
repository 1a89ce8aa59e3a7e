using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Briraria.Platform.CodeGeneration;

/// <summary>
/// The host's side of the runner: loads what the runner builds, and removes the builds that an
/// earlier content left in other hash folders. Satellite resource assemblies load into a context of
/// their own.
/// </summary>
internal sealed class AssemblyProvider : IAssemblyProvider
{
	private readonly AssemblyLoadContext _context;

	public AssemblyProvider(AssemblyLoadContext context = null)
	{
		_context = context ?? AssemblyLoadContext.Default;
	}

	public IAssemblyProvider UseAssemblyContext(bool value)
	{
		return value ? new AssemblyProvider(new AssemblyLoadContext("satellites", isCollectible: true)) : new AssemblyProvider();
	}

	public void DeleteObsoleteAssemblies(DirectoryInfo assemblyFolder, DirectoryInfo currentHashFolder, string assemblyFileName)
	{
		foreach (var folder in assemblyFolder.EnumerateDirectories()
			.Where(d => d.FullName != currentHashFolder.FullName && File.Exists(Path.Combine(d.FullName, assemblyFileName))))
		{
			folder.Delete(recursive: true);
		}
	}

	public Assembly LoadAssemblyFrom(string path)
	{
		return _context.LoadFromAssemblyPath(Path.GetFullPath(path));
	}
}
