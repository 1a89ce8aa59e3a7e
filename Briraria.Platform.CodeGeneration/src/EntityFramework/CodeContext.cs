using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.CodeDom;
using System.IO;
using System.Linq;
using System.Text;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    /// <summary>
    /// Data used during class generation.
    /// </summary>
    public class CodeContext : IDisposable
    {
        private readonly IDictionary<string, StringBuilder> _componentTexts;

        /// <summary>
        /// Initializes the class for code generation.
        /// </summary>
        /// <param name="mappings">The class root element.</param>
        /// <param name="contextName">The data context name.</param>
        /// <param name="generationType">Generation type.</param>
        /// <param name="writer">The text writer used to output code.</param>
        /// <param name="resources">Localizable resources extracted from the model.</param>
        /// <param name="generatorExecutionContext">The optional data generator context.</param>
        /// <param name="externalMappings">Metadata external to the data generation.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="contextName"/>Context name is null, empty, or contains only white spaces.
        /// </exception>
        public CodeContext(
            IList<HbmMapping> mappings,
            string contextName,
            GenerationType generationType,
            TextWriter writer,
            ConcurrentDictionary<string, ConcurrentDictionary<string, string>> resources,
            GeneratorExecutionContext? generatorExecutionContext = default,
            HashSet<HbmMapping> externalMappings = default)
        {
            // Null, empty and whitespace-only names are all reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(contextName))
            {
                throw new ArgumentNullException(nameof(contextName));
            }

            // Make sure inflections are enabled
            if (!Metadata.TextFormatter.Inflector.EnableInflection)
            {
                // Inflection is a static switch, so this turns it on for every later user in the
                // process, not just this context.
                Metadata.TextFormatter.Inflector.EnableInflection = true;
            }

            Mappings = mappings;
            CompileUnit = new CodeCompileUnit();
            ContextName = contextName;
            GenerationType = generationType;
            Writer = writer;
            GeneratorExecutionContext = generatorExecutionContext;
            ExternalMappings = externalMappings;

            _componentTexts = new Dictionary<string, StringBuilder>();
            References = new ConcurrentDictionary<string, CachedReference>();
            Sources = new ConcurrentDictionary<string, CachedType>();
            // A null resources argument is replaced with an empty dictionary, so writers can add
            // to Resources without checking for null.
            Resources = resources ?? new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
        }

        /// <summary>
        /// True is several model assembly should be generated.
        /// </summary>
        internal Dictionary<HbmMapping, bool> ActualAssemblies;

        /// <summary>
        /// List of base types for each entity mapping.
        /// </summary>
        internal readonly Dictionary<IEntityMapping, HashSet<IEntityMapping>> BaseTypes = new Dictionary<IEntityMapping, HashSet<IEntityMapping>>();

        /// <summary>
        /// List of derived types for each entity mapping.
        /// </summary>
        internal readonly Dictionary<IEntityMapping, HashSet<IEntityMapping>> DerivedTypes = new Dictionary<IEntityMapping, HashSet<IEntityMapping>>();

        /// <summary>
        /// Source HBM Mapping for each entity mapping.
        /// </summary>
        internal readonly Dictionary<IEntityMapping, HbmMapping> HbmMappings = new Dictionary<IEntityMapping, HbmMapping>();

        /// <summary>
        /// List of join table key expressions, keyed by name.
        /// </summary>
        internal readonly Dictionary<string, string> JoinTableKeyExpressions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Hbm mapping schema.
        /// </summary>
        public IList<HbmMapping> Mappings { get; }

        /// <summary>
        /// The code unit declaration.
        /// </summary>
        public CodeCompileUnit CompileUnit { get; }

        /// <summary>
        /// The data context name.
        /// </summary>
        public string ContextName { get; }

        /// <summary>
        /// Generation type.
        /// </summary>
        public GenerationType GenerationType { get; }

        /// <summary>
        /// The writer used to output files.
        /// </summary>
        public TextWriter Writer { get; private set; }

        /// <summary>
        /// The optional data generator execution context.
        /// </summary>
        public GeneratorExecutionContext? GeneratorExecutionContext { get; }

        /// <summary>
        /// The mappings defined outside the generating context.
        /// </summary>
        public HashSet<HbmMapping> ExternalMappings { get; }

        /// <summary>
        /// All known portable executable files along with their imported namespaces and types by hash code.
        /// </summary>
        internal ConcurrentDictionary<string, CachedReference> References { get; }

        /// <summary>
        /// All known source code files along with their declared namespaces and types by hash code.
        /// </summary>
        internal ConcurrentDictionary<string, CachedType> Sources { get; }

        /// <summary>
        /// Resources extracted from Product Management Tool mappings.
        /// </summary>
        internal ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Resources { get; }

        /// <summary>
        /// Builds the pipeline to be executed by calling he pipeline delegate:
        /// Delegate<CodeContext> pipeline = BuildPipeline();
        /// pipeline(context);
        /// </summary>
        /// <returns>The pipeline delegate.</returns>
        public static Delegate<CodeContext> BuildPipeline()
        {
            // Order matters. Namespaces and the hierarchy are built first, types come before
            // properties and relations, and CodeWriter and RoslynWriter come last because they
            // turn the finished compile unit into text.
            var builder = new Builder<CodeContext>();
            builder
                .Use<MetadataValidator>()
                .Use<NamespaceWriter>()
                .Use<HierarchyCollector>()
                .Use<DataContextWriter>()
                .Use<ModelWriter>()
                .Use<EnumWriter>()
                .Use<ClassWriter>()
                .Use<ExtensionSubclassWriter>()
                .Use<ComponentWriter>()
                .Use<MissingForeignKeyPropertiesCreator>()
                .Use<PropertyWriter>()
                .Use<CollectionWriter>()
                .Use<ManyToOneWriter>()
                .Use<OneToOneWriter>()
                .Use<DataContextExtensionWriter>()
                .Use<EntityToKeyRecordExtensionWriter>()
                .Use<PolymorphicCollectionToQueryConverter>()
                .Use<PolymorphicManyToOneToQueryConverter>()
                .Use<FunctionsWriter>()
                .Use<QueryWriter>()
                .Use<ModifiedFlagsWriter>()
                .Use<MetaIdWriter>()
                .Use<EntityConfigurationWriter>()
                .Use<DiscriminatorWriter>()
                .Use<CodeWriter>()
                .Use<RoslynWriter>();

            return builder.Build();
        }

        /// <summary>
        /// Text generated for <paramref name="component"/>.
        /// </summary>
        /// <param name="component">Component for which text will be placed.</param>
        /// <returns>Text generated for <paramref name="component"/>.</returns>
        public StringBuilder this[IComponent component]
        {
            get
            {
                if (component == null)
                {
                    throw new ArgumentNullException(nameof(component));
                }

                // Buffers are keyed by MetaId. The first access creates an empty buffer, so
                // reading never fails for a new component, and two components sharing a MetaId
                // share one buffer.
                if (!_componentTexts.ContainsKey(component.MetaId))
                {
                    _componentTexts.Add(component.MetaId, new StringBuilder());
                }

                return _componentTexts[component.MetaId];
            }
        }

        /// <summary>
        /// Converts to text.
        /// </summary>
        /// <returns>Converts to text.</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // Buffers are joined in dictionary enumeration order, each followed by a line break.
            foreach (var kvp in _componentTexts)
            {
                builder.AppendLine(kvp.Value.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Removes from context component.
        /// </summary>
        /// <param name="component">Component to remove.</param>
        public void Remove(IComponent component)
        {
            _componentTexts.Remove(component.MetaId);
        }

        /// <summary>
        /// Code text buffered by <see cref="Writer"/>.
        /// </summary>
        /// <returns>Code text buffered by <see cref="Writer"/>.</returns>
        internal string GetText()
        {
            // The writer is closed first so buffered text reaches the file or builder before it is
            // read.
            Writer.Close();
            string result = null;
            switch (Writer)
            {
                case StreamWriter sw:
                    if (sw.BaseStream is FileStream fileStream)
                    {
                        // The text is read back by file name and the writer is replaced by a new
                        // one on the same file, which overwrites it, so a later GetText returns
                        // only text written after this call.
                        result = File.ReadAllText(fileStream.Name);
                        Writer = new StreamWriter(fileStream.Name);
                    }
                    break;

                case StringWriter stringWriter:
                    result = stringWriter.GetStringBuilder().ToString();
                    // A fresh StringWriter replaces the closed one so writing can go on after the
                    // text is taken.
                    Writer = new StringWriter();
                    break;
            }
            // Any other writer type gives null; it has been closed but is not replaced.
            return result;
        }

        /// <summary>
        /// Disposes <see cref="Writer"/>.
        /// </summary>
        public void Dispose()
        {
            Writer?.Dispose();
        }
    }
}
