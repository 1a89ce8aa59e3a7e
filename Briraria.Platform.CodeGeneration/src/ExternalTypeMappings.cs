/*
 * Reads a text file of table;column;type records and rewrites the data type of matching properties
 * throughout a list of HbmMapping objects. Apply loads the file with retries, parses each line
 * into a case-insensitive table-to-column-to-type dictionary, then walks every mapping with a
 * nested visitor that keeps the current table on a stack. The visitor also records the tables it
 * reached and the columns it matched, and those sets drive warnings for file entries that touched
 * nothing. Problems become build diagnostics through the optional context; without one they go
 * unreported, except that a read failure is always rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Briraria.Platform.Common.Extensions;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

#nullable enable

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Загружает внешние данные и применяет линейно ко всем записям последовательности <see cref="HbmMapping"/>, чьи значения определены во внешних данных.
	/// </summary>
	public class ExternalTypeMappings
	{
		/// <summary>
		/// Destination objects are changed in place; nothing is returned.
		/// </summary>
		public static void Apply(GeneratorExecutionContext? context, string externalMappingFilePath,
			IList<HbmMapping> destination)
		{
			string[] externalMappings;
			try
			{
				// Загружаем конфигурацию из текстового файла.
				// Файл открывается именно так, ибо нам нужен тот же метод доступа к файлу, который использует возвращающая файл VS (созддание другой читающей копии может привести к ошибке из-за конфликтующих разрешений на открытие файла).
				externalMappings = ReadAllLinesWithRetry(externalMappingFilePath);
			}
			catch (Exception externalMappingException)
			{
				context?.LogErrorAndStopBuild(externalMappingException);
				// The failure is reported first and then rethrown, so the caller still gets the
				// exception after the diagnostic.
				throw;
			}
			// Both levels ignore case, so "Orders;ID;Int32" and "ORDERS;id;Int32" land on the same
			// entry.
			Dictionary<string, Dictionary<string, string>> mapping = new(StringComparer.InvariantCultureIgnoreCase);

			// Преобразуем конфигурацию в структурированный формат.
			foreach (var line in externalMappings.Select(s => s.RemoveWhitespaces()))
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				// The limit of 3 puts everything after the second semicolon into the type column,
				// so "T;C;A;B" hands "A;B" to the DataType check as one value.
				var columns = line.Split(new[] { ';' }, 3);
				// Without two semicolons a record can't be placed under a table and column, so it
				// is skipped after the error.
				if (columns.Length != 3)
				{
					context?.LogErrorAndStopBuild(
						$"External type mapping file \"{externalMappingFilePath}\" does not contain 3 semicolon separated columns.");
					continue;
				}

				// These checks and the DataType check below only report; the record is still
				// stored afterwards.
				if (string.IsNullOrWhiteSpace(columns[0]))
					context?.LogErrorAndStopBuild(
						$"External type mapping file \"{externalMappingFilePath}\" has record without table name.");

				if (string.IsNullOrWhiteSpace(columns[1]))
					context?.LogErrorAndStopBuild(
						$"External type mapping file \"{externalMappingFilePath}\" has record without column name.");

				if (string.IsNullOrWhiteSpace(columns[2]))
					context?.LogErrorAndStopBuild(
						$"External type mapping file \"{externalMappingFilePath}\" has record without type name.");

				if (!mapping.ContainsKey(columns[0]))
					mapping.Add(columns[0], new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase));

				if ((!Enum.TryParse(columns[2], true, out DataType _)))
					context?.LogErrorAndStopBuild(
						$"External type mapping file \"{externalMappingFilePath}\" contains type \"{columns[2]}\" which is not a valid DataType.");

				// A later line with the same table and column replaces the earlier type without
				// any report.
				mapping[columns[0]][columns[1]] = columns[2];
			}

			try
			{
				// The visitor also receives the whole destination list, because it passes that
				// list to every table lookup.
				var visitor = new Visitor(mapping, destination);

				// Посещаем все значения HbmMapping.
				foreach (var item in destination)
				{
					item.Accept(visitor, 0);
				}

				// Обратно сообщаем о записях цельного внешнего файла, которые не были применёны ни к одному свойству к метаданным.
				LogWarningsForMissingMappings(context, externalMappingFilePath, mapping, visitor.ModelTables,
					visitor.MatchedColumnsByTable);
			}
			catch (Exception e)
			{
				// Чтобы не было ещё больше сбоев времени исполнения, запаянных ещё во времени компиляции (генераторном коде)
				context?.LogErrorAndStopBuild(e);
			}
		}

		private const int FileReadAttempts = 6;
		private const int InitialRetryDelayMs = 50;

		private static string[] ReadAllLinesWithRetry(string filePath)
		{
			int delayMs = InitialRetryDelayMs;

			// Attempts 1 to 5 catch an IOException and wait 50, 100, 200, 400 and 800 ms; on
			// attempt 6 the filter fails and the exception propagates. Other exception types are
			// not retried.
			for (int attempt = 1; attempt <= FileReadAttempts; attempt++)
			{
				try
				{
					return ReadAllLinesWithSharedAccess(filePath);
				}
				catch (IOException) when (attempt < FileReadAttempts)
				{
					// Возникла временная блокировка файла -> пауза и повторная попытка
					Thread.Sleep(delayMs);
					delayMs *= 2; // экспоненциальное увеличение задержки
				}
			}

			// Последняя попытка
			return ReadAllLinesWithSharedAccess(filePath);
		}

		private static string[] ReadAllLinesWithSharedAccess(string filePath)
		{
			var lines = new List<string>();
			// Sharing Read, Write and Delete lets the open succeed while another handle already
			// holds the file for writing or deletion.
			using (var fileStream = new FileStream(
				filePath,
				FileMode.Open,
				FileAccess.Read,
				FileShare.Delete | FileShare.Read | FileShare.Write))
			using (var reader = new StreamReader(fileStream))
			{
				// ReadLine strips the line terminators and returns null at end of stream, which
				// ends the loop.
				while (reader.ReadLine() is {} line)
				{
					lines.Add(line);
				}
				return lines.ToArray();
			}
		}

		private static void LogWarningsForMissingMappings(GeneratorExecutionContext? context,
			string externalMappingFilePath, Dictionary<string, Dictionary<string, string>> source,
			IReadOnlyCollection<string> modelTables, IReadOnlyDictionary<string, HashSet<string>> matchedColumnsByTable)
		{
			// Warnings need a context to go to, so without one the whole check is skipped.
			if (context == null) return;

			foreach (var table in source)
			{
				var tableName = table.Key;
				// A table the visitor never reached draws one warning for the table, not one per
				// column.
				if (!modelTables.Contains(tableName))
				{
					context?.LogWarning(
						$"External type mapping file \"{externalMappingFilePath}\" contains table \"{tableName}\" which is absent in metadata model.");
					continue;
				}

				// A visited table with no matched columns has no entry here, so modelColumns stays
				// null and each of its file columns is warned about.
				matchedColumnsByTable.TryGetValue(tableName, out var modelColumns);

				foreach (var columnName in table.Value.Keys)
				{
					if (modelColumns != null && modelColumns.Contains(columnName))
						continue;

					context?.LogWarning(
						$"External type mapping file \"{externalMappingFilePath}\" contains column \"{tableName}.{columnName}\" which is absent in metadata model.");
				}
			}
		}

		/// <summary>
		/// The int state is only threaded through these overrides. Stacks hold the enclosing
		/// HbmMapping and the current table, so each property is looked up under its nearest
		/// enclosing table.
		/// </summary>
		private class Visitor : Visitor<int>
		{
			private readonly Dictionary<string, Dictionary<string, string>> _source;
			private readonly IList<HbmMapping> _destination;
			/// <summary>
			/// VisitProperty peeks this stack, so a table must be pushed by an entity or subclass
			/// target before any property is reached.
			/// </summary>
			private readonly Stack<string> _tables = new();
			private readonly Stack<HbmMapping> _mappings = new();
			private readonly HashSet<string> _modelTables = new(StringComparer.InvariantCultureIgnoreCase);
			private readonly Dictionary<string, HashSet<string>> _matchedColumnsByTable =
				new(StringComparer.InvariantCultureIgnoreCase);


			public IReadOnlyCollection<string> ModelTables => _modelTables;
			public IReadOnlyDictionary<string, HashSet<string>> MatchedColumnsByTable => _matchedColumnsByTable;

			public Visitor(Dictionary<string, Dictionary<string, string>> source, IList<HbmMapping> destination)
			{
				_source = source;
				_destination = destination;
			}

			public override int VisitHbmMapping(HbmMapping composite, int state)
			{
				// Subclass targets need the enclosing mapping, since their entity lookup is given
				// the Name of the mapping on top.
				_mappings.Push(composite);
				state = base.VisitHbmMapping(composite, state);
				_mappings.Pop();
				return state;
			}

			public override int VisitHbmExtensionSubclass(HbmExtensionSubclass composite, int state)
			{
				// The subclass's children are visited once per target, each time under that
				// target's table, so one property can match entries in several tables.
				foreach (var target in composite.Targets)
				{
					string table = target
						.name.GetEntityMapping(_destination, _mappings.Peek().Name)
						.entityMapping.GetTableOrView(_destination);

					_modelTables.Add(table);
					_tables.Push(table);
					state = base.VisitHbmExtensionSubclass(composite, state);
					_tables.Pop();
				}

				return state;
			}

			public override bool EnterEntityMapping(IEntityMapping composite, int state)
			{
				// The entity's Mapped flag is handed back to the base visitor as the decision to
				// enter it.
				return composite.Mapped;
			}

			public override int VisitEntityMapping(IEntityMapping composite, int state)
			{
				string table = composite.GetTableOrView(_destination);
				_modelTables.Add(table);

				_tables.Push(table);
				state = base.VisitEntityMapping(composite, state);
				_tables.Pop();
				return state;
			}

			public override int VisitProperty(IProperty leaf, int state)
			{
				// Peek throws if no table has been pushed yet.
				string table = _tables.Peek();

				// Дискриминаторный столбец всегда ровно 1
				string? columnName = leaf.Columns.FirstOrDefault()?.name;

				if (columnName != null
				    && _source.TryGetValue(table, out var columns)
				    && columns.TryGetValue(columnName, out var type))
				{
					if (!_matchedColumnsByTable.TryGetValue(table, out var matched))
					{
						matched = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
						_matchedColumnsByTable[table] = matched;
					}

					// A column counts as matched even when its type already equals the file's
					// type, so it draws no warning.
					matched.Add(columnName);

					// This comparison is case-sensitive, unlike the table and column lookups, so
					// "int32" against "Int32" still rewrites the type.
					if (leaf.Type.name != type)
					{
						SetType(leaf, type);
					}
				}

				return base.VisitProperty(leaf, state);
			}

			private static void SetType(IProperty property, string type)
			{
				// Property kinds other than these five are still counted as matched, but their
				// type is left unchanged.
				switch (property)
				{
					case HbmProperty p:
						p.type1 = type;
						break;
					case HbmDiscriminator p:
						p.type = type;
						break;
					case HbmId p:
						p.type1 = type;
						break;
					case HbmKeyProperty p:
						p.type1 = type;
						break;
					case HbmVersion p:
						p.type = type;
						break;
				}
			}
		}
	}
}
