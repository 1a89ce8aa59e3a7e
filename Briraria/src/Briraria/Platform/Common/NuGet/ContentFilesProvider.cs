/*
 * Finds a package's content files in the local NuGet global packages folder. GetContentFiles walks
 * the lowered id and version folders and deserializes the nuspec with a serializer whose
 * namespaces XmlAttributeOverridesProvider and XmlAttributeProvider rewrite. It then turns each
 * contentFiles entry into a full path, optionally filtered by extension. Any missing folder or
 * file throws instead of being skipped, and the serializer is kept in a static field shared by all
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using NuGet;
using NuGet.Configuration;

namespace Briraria.Platform.Common.NuGet
{
    public static class ContentFilesProvider
    {
        private const string Ns = "http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd";

        /// <summary>
        /// Created on the first call and reused by later calls.
        /// </summary>
        private static XmlSerializer _serializer;

        /// <summary>
        /// Lists every type the serializer meets in a nuspec; a type left out gets no override and
        /// would keep its placeholder namespace.
        /// </summary>
        private static readonly Type[] Types =
        {
            typeof(package),
            typeof(packageMetadata),
            typeof(packageMetadataRepository),
            typeof(contentFileEntries),
            typeof(referenceGroup),
            typeof(reference),
            typeof(frameworkReference),
            typeof(frameworkReferenceGroup),
            typeof(dependencyGroup),
            typeof(dependency),
            typeof(packageMetadataLicense),
            typeof(packageMetadataPackageType),
            typeof(packageMetadataDependencies),
            typeof(packageMetadataFrameworkAssembly),
            typeof(packageMetadataReferences),
            typeof(packageMetadataContentFiles),
            typeof(packageFile)
        };

        public static string[] GetContentFiles(
            this string packageName,
            string packageVersion,
            string extension = null)
        {
            // A blank or whitespace-only value also throws ArgumentNullException, not just null.
            if (string.IsNullOrWhiteSpace(packageName))
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            if (string.IsNullOrWhiteSpace(packageVersion))
            {
                throw new ArgumentNullException(nameof(packageVersion));
            }

            // The package cache stores folders and the nuspec under the lower-cased id and
            // version, so both are lowered before building paths.
            packageName = packageName.ToLowerInvariant();
            packageVersion = packageVersion.ToLowerInvariant();

            // Loads the default user and machine NuGet configuration to find the root of the
            // global packages folder.
            var globalPackagesFolder = SettingsUtility.GetGlobalPackagesFolder(Settings.LoadDefaultSettings(null));

            // The expected layout is root/id/version/id.nuspec, and each level is checked in turn
            // so the exception names the first missing path.
            var packageFolder = Path.Combine(globalPackagesFolder, packageName);
            if (!Directory.Exists(packageFolder))
            {
                throw new DirectoryNotFoundException(packageFolder);
            }

            var packageVersionFolder = Path.Combine(packageFolder, packageVersion);
            if (!Directory.Exists(packageVersionFolder))
            {
                throw new DirectoryNotFoundException(packageVersionFolder);
            }

            var specPath = Path.Combine(packageVersionFolder, $"{packageName}.nuspec");
            if (!File.Exists(specPath))
            {
                // The exception message is only the variable name, while the path goes into
                // FileName.
                throw new FileNotFoundException(nameof(specPath), specPath);
            }

            // The generated types carry a placeholder namespace, so the real schema namespace is
            // substituted here before deserializing. A serializer built with overrides is not
            // cached by the framework, so the first one is kept.
            var serializer = _serializer ??= new XmlSerializer(typeof(package), Types.GetXmlAttributeOverrides(Ns));
            using var xmlStream = new FileStream(specPath, FileMode.Open, FileAccess.Read);
            using var xmlReader = new StreamReader(xmlStream);
            var nuspec = (package)serializer.Deserialize(xmlReader);

            var result = new List<string>();
            // A package without a contentFiles folder throws, even when no entries are listed or
            // none match the extension.
            var contentFilesPath = Path.Combine(packageVersionFolder, "contentFiles");
            if (!Directory.Exists(contentFilesPath))
                throw new DirectoryNotFoundException(contentFilesPath);

            foreach (contentFileEntries contentFileEntry in nuspec.metadata.contentFiles.Items)
            {
                // The filter is a case-insensitive suffix match on include, so ".CS" matches
                // "any/any/Foo.cs"; a blank extension keeps every entry.
                if (!string.IsNullOrWhiteSpace(extension) &&
                    !contentFileEntry.include.ToLowerInvariant().EndsWith(extension.ToLowerInvariant()))
                    continue;

                // include is resolved against the contentFiles folder and normalized, and an entry
                // that names an absent file throws.
                var contentFilePath = Path.GetFullPath(
                    Path.Combine(contentFilesPath, contentFileEntry.include));
                if (!File.Exists(contentFilePath))
                    throw new FileNotFoundException(nameof(contentFilePath), contentFilePath);

                result.Add(contentFilePath);
            }

            return result.ToArray();
        }
    }

    /// <summary>
    /// Builds one override per type, each backed by an XmlAttributeProvider that supplies the
    /// rewritten attributes.
    /// </summary>
    internal static class XmlAttributeOverridesProvider
    {
        public static XmlAttributeOverrides GetXmlAttributeOverrides(this IEnumerable<Type> types, string @namespace)
        {
            var overrides = new XmlAttributeOverrides();

            foreach (var type in types)
            {
                var attributes = new XmlAttributes(new XmlAttributeProvider(type, @namespace));

                overrides.Add(type, attributes);
            }

            return overrides;
        }
    }

    /// <summary>
    /// Exposes a type's attributes with XmlRoot and XmlType moved to the given namespace and the
    /// CLR type name; every other attribute is dropped.
    /// </summary>
    internal sealed class XmlAttributeProvider : ICustomAttributeProvider
    {
        private readonly string _namespace;
        private readonly Type _type;

        public XmlAttributeProvider(Type type, string @namespace)
        {
            _type = type;
            _namespace = @namespace;
        }

        public object[] GetCustomAttributes(bool inherit)
        {
            var attributes = new List<object>();

            foreach (var attribute in _type.GetCustomAttributes(inherit))
            {
                switch (attribute)
                {
                    // Reflection returns new attribute instances on each call, so changing them
                    // leaves the type's own metadata untouched.
                    case XmlRootAttribute root:
                        root.Namespace = _namespace;
                        // The element name becomes the CLR type name, so the document root must be
                        // named package to match that class.
                        root.ElementName = _type.Name;
                        attributes.Add(root);
                        break;
                    case XmlTypeAttribute xmlType:
                        xmlType.Namespace = _namespace;
                        xmlType.TypeName = _type.Name;
                        attributes.Add(xmlType);
                        break;
                }
            }

            return attributes.ToArray();
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            // Typed lookups skip the rewrite and return the original attributes, still carrying
            // the placeholder namespace.
            return _type.GetCustomAttributes(attributeType, inherit);
        }

        public bool IsDefined(Type attributeType, bool inherit)
        {
            return GetCustomAttributes(attributeType, inherit).Any();
        }
    }
}
