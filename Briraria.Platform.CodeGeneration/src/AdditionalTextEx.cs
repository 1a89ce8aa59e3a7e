/*
 * Wraps a file path as a Roslyn AdditionalText whose contents are read from disk once, on the
 * first GetText call, and then cached.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Briraria.Platform.CodeGeneration
{
	public class AdditionalTextEx : AdditionalText
	{
		private readonly Lazy<string> _text;

		public override string Path { get; }

		public AdditionalTextEx(string path)
		{
			Path = path;
			_text = new Lazy<string>(() => File.ReadAllText(Path));
		}

		public override SourceText GetText(CancellationToken cancellationToken = new CancellationToken())
		{
			// The cancellation token is ignored, and the cached string is wrapped as new UTF-8
			// source text on each call.
			return SourceText.From(_text.Value, Encoding.UTF8);
		}
	}
}
