/*
 * Finds types by full name in the assemblies referenced by the current compilation, reading each
 * assembly's metadata once with System.Reflection.Metadata. It stores public types, their
 * properties and the versions of the assemblies each one references into the CodeContext's
 * concurrent dictionaries, and for assemblies carrying LocalizableAttribute it also stores string
 * resources. FindExternalType runs CacheReferences lazily while References is empty, under a
 * static semaphore. CacheReferences opens each reference file and hands its metadata to
 * CacheReferencedTypes, which fills types and properties, and to CacheReferencedResources, which
 * fills Resources. FindExternalOrSourceType falls back to a source lookup, and every lookup
 * returns null without a GeneratorExecutionContext.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Threading;
using Microsoft.CodeAnalysis;
using System.Reflection.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class CodeContextReferencesCachingExtension
    {
        /// <summary>
        /// This semaphore should be shared for all contexts because they use same static cache.
        /// So only one context can cache at once.
        /// And the waiting time is no more than 3 minutes. If the caching is not completed even after 3 minutes, an exception is triggered.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new(1);
        
        /// <summary>
        /// Returns the first reference whose type table holds the exact full name.
        /// ConcurrentDictionary has no defined enumeration order, so when two assemblies define the
        /// same name either may be returned.
        /// </summary>
        internal static CachedType? FindExternalType(this CodeContext state, string fullName)
        {
            if (state.GeneratorExecutionContext is null)
                return null;

            // If no reference path exists on disk, References stays empty, so every call waits on
            // the semaphore and scans again.
            if (!state.References.Any())
            {
                // We need to cache references for future updates, so we must wait until the caching is complete but only if it's still running.
                // No more than 3 minutes because it may indicate it's stuck.
                if (!Semaphore.Wait(TimeSpan.FromMinutes(3)))
                    throw new TimeoutException($"{nameof(CacheReferences)}() executes too long.");

                // Releasing in finally keeps a failing cache pass from leaving the semaphore held
                // and timing out later callers.
                try
                {
                    state.CacheReferences();
                }
                finally
                {
                    Semaphore.Release();
                }
            }

            foreach (CachedReference reference in state.References.Values)
            {
                if (reference.Types.TryGetValue(fullName, out var cachedType))
                    return cachedType;
            }

            return null;
        }

        /// <summary>
        /// The parts are joined with a dot, so "A.B" and "C" give "A.B.C". An empty namespace gives
        /// ".C", which never matches because types without a namespace are not cached.
        /// </summary>
        internal static CachedType? FindExternalType(this CodeContext state, string namespaceName, string typeName)
        {
            return state.FindExternalType(namespaceName + "." + typeName);
        }

        /// <summary>
        /// External types are checked first, so a referenced type shadows a source type with the
        /// same full name.
        /// </summary>
        internal static CachedType? FindExternalOrSourceType(this CodeContext state, string fullName)
        {
            return state.FindExternalType(fullName) ?? state.FindSourceType(fullName);
        }

        internal static CachedType? FindExternalOrSourceType(this CodeContext state, string namespaceName, string typeName)
        {
            return state.FindExternalOrSourceType(namespaceName + "." + typeName);
        }

        public static CachedProperty? FindProperty(this CachedType type, string name)
        {
            // When the name is missing, TryGetValue leaves the out value at its default, which is
            // what gets returned.
            type.Properties.TryGetValue(name, out var property);

            return property;
        }

        /// <summary>
        /// The check repeats the caller's test because a second caller that waited on the semaphore
        /// finds the cache already filled by the first.
        /// </summary>
        private static void CacheReferences(this CodeContext state)
        {
            // references already cached this generation session, we don't need to cache them again.
            if (state.References.Any())
                return;

            // Only references whose Display is an existing file path are read. Other references
            // are skipped.
            foreach (var reference in state.GeneratorExecutionContext!.Value.Compilation.References
                         .Where(r => File.Exists(r.Display)))
            {
                // Entries are keyed by file path, and the factory's parameter is that same path
                // stored as the reference's Name.
                state.References.GetOrAdd(reference.Display!, (s =>
                {
                    // The StreamReader is used only for its BaseStream. All metadata and resource
                    // reads happen inside this factory, before both readers are disposed.
                    using var assemblyStream = new StreamReader(reference.Display!);
                    using var portableExecutableReader = new PEReader(assemblyStream.BaseStream);
                    var cachedReference = new CachedReference() { Name = s };
                    // An image without metadata is still recorded with no types, so the path
                    // counts as cached.
                    if (!portableExecutableReader.HasMetadata)
                        return cachedReference;

                    var metadataReader = portableExecutableReader.GetMetadataReader();
                    CacheReferencedTypes(metadataReader, cachedReference);
                    // check if the assembly is localization one to avoid processing unrelated files
                    if (IsLocalizationAssembly(metadataReader))
                        CacheReferencedResources(state, portableExecutableReader, metadataReader);

                    return cachedReference;
                }));
            }
        }

#nullable disable
        /// <summary>
        /// Nested types have an empty namespace in metadata and are skipped along with non-public
        /// top-level types. Keys keep metadata names, so a generic type is stored with its arity
        /// suffix, for example "N.List`1".
        /// </summary>
        private static void CacheReferencedTypes(MetadataReader metadataReader, CachedReference reference)
        {
            foreach (var handle in metadataReader.TypeDefinitions)
            {
                var typeDef = metadataReader.GetTypeDefinition(handle);
                var nsName = metadataReader.GetString(typeDef.Namespace);
                if (string.IsNullOrEmpty(nsName) || !typeDef.Attributes.HasFlag(TypeAttributes.Public)) continue;
                var typeName = metadataReader.GetString(typeDef.Name);
                var isEnum = IsEnum(metadataReader, typeDef);
                // GetOrAdd keeps the first definition when a name repeats, and its properties are
                // read only once.
                reference.Types.GetOrAdd(nsName + "." + typeName, (s =>
                {
                    var cachedType = new CachedType { Name = s, IsEnum = isEnum, CachedReference = reference };
                    CacheReferencedProperties(metadataReader, typeDef, cachedType);
                    return cachedType;
                }));
            }

            foreach (var assemblyReferenceHandle in metadataReader.AssemblyReferences)
            {
                var assemblyReference = metadataReader.GetAssemblyReference(assemblyReferenceHandle);
                var referenceName = metadataReader.GetString(assemblyReference.Name);
                // Maps each referenced assembly's simple name to its version; a repeated name
                // keeps the first version.
                reference.Versions.GetOrAdd(referenceName, assemblyReference.Version);
            }
        }

        /// <summary>
        /// Properties sharing a name, such as overloaded indexers, keep only the first, whose
        /// return type comes from decoding its signature.
        /// </summary>
        private static void CacheReferencedProperties(MetadataReader metadataReader, TypeDefinition typeDef, CachedType type)
        {
            foreach (var propertyHandle in typeDef.GetProperties())
            {
                var propertyDef = metadataReader.GetPropertyDefinition(propertyHandle);
                var propertyName = metadataReader.GetString(propertyDef.Name);
                type.Properties.GetOrAdd(propertyName, (s =>
                {
                    var signature = propertyDef.DecodeSignature(SignatureProvider.Default, null);
                    return new CachedProperty { Name = s, ReturnType = signature.ReturnType };
                }));
            }
        }

        private static void CacheReferencedResources(CodeContext state, PEReader portableExecutableReader, MetadataReader metadataReader)
        {
            foreach (ManifestResourceHandle resourceHandle in metadataReader.ManifestResources)
            {
                var resource = metadataReader.GetManifestResource(resourceHandle);
                // The key drops only the last extension, so "Shop.Strings.resources" becomes
                // "Shop.Strings".
                var resourceFilename = Path.GetFileNameWithoutExtension(metadataReader.GetString(resource.Name));
                // The entry is created before any reading, so it stays empty if the header is
                // missing or parsing fails.
                state.Resources.TryAdd(resourceFilename, new ConcurrentDictionary<string, string>());

                var corHeader = portableExecutableReader.PEHeaders.CorHeader;
                if (corHeader is null) continue;

                // Each manifest resource offset is relative to the CLI resources directory. The
                // blob there starts with a 4-byte length followed by that many bytes of .resources
                // data.
                var resourcesSectionData = portableExecutableReader.GetSectionData(corHeader!.ResourcesDirectory.RelativeVirtualAddress);
                var blobReader = resourcesSectionData.GetReader((int)resource.Offset, resourcesSectionData.Length - (int)resource.Offset);
                var length = blobReader.ReadUInt32();
                byte[] resourceFile = blobReader.ReadBytes((int)length);

                try
                {
                    using var resourceStream = new MemoryStream(resourceFile);
                    using var resourceReader = new ResourceReader(resourceStream);
                    var resources = resourceReader.GetEnumerator();
                    while (resources.MoveNext())
                    {
                        // Only entries whose key and value are both strings are kept.
                        if (resources.Key is not string key || resources.Value is not string value) continue;

                        // it could be a mistake in translation names, because property names can't contain a dot in it.
                        key = key.Replace(".", "_");
                        // After dots become underscores, "Order.Name" is stored as "Order_Name".
                        // TryAdd keeps the first value if two keys collapse to the same name.
                        state.Resources[resourceFilename].TryAdd(key, value);
                    }
                }
                catch (Exception e)
                {
                    // A resource that fails to parse is logged as a warning, and the loop
                    // continues with the next one.
                    state.GeneratorExecutionContext?.LogWarning(e.ToString(), Warning.CodeGeneration);
                }
            }
        }

        /// <summary>
        /// True when any assembly-level attribute resolves to
        /// System.ComponentModel.LocalizableAttribute, compared by metadata string handles.
        /// </summary>
        private static bool IsLocalizationAssembly(MetadataReader metadataReader)
        {
            AssemblyDefinition assemblyDefinition = metadataReader.GetAssemblyDefinition();
            MetadataStringComparer stringComparer = metadataReader.StringComparer;
            foreach (CustomAttributeHandle attributeHandle in assemblyDefinition.GetCustomAttributes())
            {
                CustomAttribute attribute = metadataReader.GetCustomAttribute(attributeHandle);

                if (TryGetAttributeName(metadataReader, attribute, out var namespaceHandle, out var nameHandle)
                    && stringComparer.Equals(namespaceHandle, "System.ComponentModel") 
                    && stringComparer.Equals(nameHandle, "LocalizableAttribute"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the attribute's constructor to the namespace and name handles of its declaring
        /// type, whether that type is defined in this assembly or referenced.
        /// </summary>
        private static bool TryGetAttributeName(
            MetadataReader metadataReader,
            CustomAttribute customAttribute,
            out StringHandle typeNamespaceHandle,
            out StringHandle typeNameHandle)
        {
            EntityHandle constructor = customAttribute.Constructor;
            switch (constructor.Kind)
            {
                case HandleKind.MethodDefinition:
                {
                    MethodDefinition ctor = metadataReader.GetMethodDefinition(
                        (MethodDefinitionHandle)constructor);
                    TypeDefinition type = metadataReader.GetTypeDefinition(ctor.GetDeclaringType());
                    typeNamespaceHandle = type.Namespace;
                    typeNameHandle = type.Name;
                    return true;
                }

                case HandleKind.MemberReference:
                    {
                        EntityHandle container = metadataReader.GetMemberReference((MemberReferenceHandle)constructor).Parent;
                        if (container.Kind == HandleKind.TypeReference)
                        {
                            TypeReference type = metadataReader.GetTypeReference((TypeReferenceHandle)container);
                            typeNamespaceHandle = type.Namespace;
                            typeNameHandle = type.Name;
                            return true;
                        }

                        // All other reference kinds are forbidden by metadata spec.
                        // Even method references of the form [MethodName] are encoded as
                        // MethodDefinition handles in this invalid case.
                        break;
                    }
            }

            // Unresolved constructors return false with nil handles, so that attribute is simply
            // not counted.
            typeNamespaceHandle = default(StringHandle);
            typeNameHandle = default(StringHandle);
            return false;
        }

        private static bool IsEnum(MetadataReader metadataReader, TypeDefinition typeDef)
        {
            // Only a base type given as a TypeReference is examined. A base given as a
            // TypeDefinition or a TypeSpecification returns false.
            if (typeDef.BaseType.Kind == HandleKind.TypeReference)
            {
                var handle = (TypeReferenceHandle)typeDef.BaseType;
                var typeRef = metadataReader.GetTypeReference(handle);
                var namespaceName = metadataReader.GetString(typeRef.Namespace);
                var typeName = metadataReader.GetString(typeRef.Name);

                return namespaceName + "." + typeName == "System.Enum";
            }

            return false;
        }
#nullable restore
    }
}
