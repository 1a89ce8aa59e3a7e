/*
 * Top-level generation settings: the output folder, per-assembly options and a flag for emitting
 * generated files.
 */
using System.Collections.Generic;
using System.IO;

namespace Briraria.Platform.CodeGeneration
{
	public class GenerationOptions
	{
		private string? _outputFolder;

		public string? OutputFolder
		{
			get
			{
				// The first read resolves a relative folder against the current directory and
				// stores it, so "out" read under C:\work becomes C:\work\out for good.
				if (_outputFolder != null && !Path.IsPathRooted(_outputFolder))
				{
					var currentFolder = Directory.GetCurrentDirectory();
					_outputFolder = System.IO.Path.GetFullPath(Path.Combine(currentFolder, _outputFolder));
				}

				return _outputFolder;
			}
			set => _outputFolder = value;
		}

		public List<AssemblyOptions> Assemblies { get; set; } = new();

		public bool EmitCompilerGeneratedFiles { get; set; }
	}
}
