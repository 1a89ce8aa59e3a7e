using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Поставщик конфигурации генераторов, отдающий параметры дополнительных файлов,
	/// заданные при запуске генераторов во время выполнения.
	/// </summary>
	public sealed class AnalyzerConfigOptionsProviderEx : AnalyzerConfigOptionsProvider
	{
		private readonly ImmutableDictionary<object, AnalyzerConfigOptions> _treeOptions;

		private AnalyzerConfigOptionsProviderEx(ImmutableDictionary<object, AnalyzerConfigOptions> treeOptions)
		{
			_treeOptions = treeOptions;
		}

		/// <summary>
		/// Пустой экземпляр поставщика.
		/// </summary>
		public static AnalyzerConfigOptionsProviderEx Empty { get; } = new AnalyzerConfigOptionsProviderEx(ImmutableDictionary<object, AnalyzerConfigOptions>.Empty);

		public override AnalyzerConfigOptions GlobalOptions => AnalyzerConfigOptionsEx.Empty;

		public override AnalyzerConfigOptions GetOptions(SyntaxTree tree) => GetOptions((object)tree);

		public override AnalyzerConfigOptions GetOptions(AdditionalText textFile) => GetOptions((object)textFile);

		/// <summary>
		/// Returns a provider that also holds the given options of syntax trees or additional files.
		/// </summary>
		public AnalyzerConfigOptionsProviderEx WithAdditionalTreeOptions(ImmutableDictionary<object, AnalyzerConfigOptions> options)
		{
			return new AnalyzerConfigOptionsProviderEx(_treeOptions.SetItems(options));
		}

		private AnalyzerConfigOptions GetOptions(object key)
		{
			return _treeOptions.TryGetValue(key, out var options) ? options : AnalyzerConfigOptionsEx.Empty;
		}
	}
}
