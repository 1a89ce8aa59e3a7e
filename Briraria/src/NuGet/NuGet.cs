using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System;

namespace NuGet
{
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadata
    {
        private string idField;

        private string versionField;

        private string titleField;

        private string authorsField;

        private string ownersField;

        private string licenseUrlField;

        private string projectUrlField;

        private string iconUrlField;

        private bool requireLicenseAcceptanceField;

        private bool requireLicenseAcceptanceFieldSpecified;

        private bool developmentDependencyField;

        private bool developmentDependencyFieldSpecified;

        private string descriptionField;

        private string summaryField;

        private string releaseNotesField;

        private string copyrightField;

        private string languageField;

        private string tagsField;

        private bool serviceableField;

        private bool serviceableFieldSpecified;

        private string iconField;

        private packageMetadataRepository repositoryField;

        private packageMetadataLicense licenseField;

        private packageMetadataPackageType[] packageTypesField;

        private packageMetadataDependencies dependenciesField;

        private packageMetadataFrameworkAssembly[] frameworkAssembliesField;

        private frameworkReferenceGroup[] frameworkReferencesField;

        private packageMetadataReferences referencesField;

        private packageMetadataContentFiles contentFilesField;

        private string minClientVersionField;

        public packageMetadata()
        {
            languageField = "en-US";
        }

        /// <remarks/>
        public string id
        {
            get
            {
                return idField;
            }
            set
            {
                idField = value;
            }
        }

        /// <remarks/>
        public string version
        {
            get
            {
                return versionField;
            }
            set
            {
                versionField = value;
            }
        }

        /// <remarks/>
        public string title
        {
            get
            {
                return titleField;
            }
            set
            {
                titleField = value;
            }
        }

        /// <remarks/>
        public string authors
        {
            get
            {
                return authorsField;
            }
            set
            {
                authorsField = value;
            }
        }

        /// <remarks/>
        public string owners
        {
            get
            {
                return ownersField;
            }
            set
            {
                ownersField = value;
            }
        }

        /// <remarks/>
        [XmlElement(DataType = "anyURI")]
        public string licenseUrl
        {
            get
            {
                return licenseUrlField;
            }
            set
            {
                licenseUrlField = value;
            }
        }

        /// <remarks/>
        [XmlElement(DataType = "anyURI")]
        public string projectUrl
        {
            get
            {
                return projectUrlField;
            }
            set
            {
                projectUrlField = value;
            }
        }

        /// <remarks/>
        [XmlElement(DataType = "anyURI")]
        public string iconUrl
        {
            get
            {
                return iconUrlField;
            }
            set
            {
                iconUrlField = value;
            }
        }

        /// <remarks/>
        public bool requireLicenseAcceptance
        {
            get
            {
                return requireLicenseAcceptanceField;
            }
            set
            {
                requireLicenseAcceptanceField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public bool requireLicenseAcceptanceSpecified
        {
            get
            {
                return requireLicenseAcceptanceFieldSpecified;
            }
            set
            {
                requireLicenseAcceptanceFieldSpecified = value;
            }
        }

        /// <remarks/>
        public bool developmentDependency
        {
            get
            {
                return developmentDependencyField;
            }
            set
            {
                developmentDependencyField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public bool developmentDependencySpecified
        {
            get
            {
                return developmentDependencyFieldSpecified;
            }
            set
            {
                developmentDependencyFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string description
        {
            get
            {
                return descriptionField;
            }
            set
            {
                descriptionField = value;
            }
        }

        /// <remarks/>
        public string summary
        {
            get
            {
                return summaryField;
            }
            set
            {
                summaryField = value;
            }
        }

        /// <remarks/>
        public string releaseNotes
        {
            get
            {
                return releaseNotesField;
            }
            set
            {
                releaseNotesField = value;
            }
        }

        /// <remarks/>
        public string copyright
        {
            get
            {
                return copyrightField;
            }
            set
            {
                copyrightField = value;
            }
        }

        /// <remarks/>
        [DefaultValue("en-US")]
        public string language
        {
            get
            {
                return languageField;
            }
            set
            {
                languageField = value;
            }
        }

        /// <remarks/>
        public string tags
        {
            get
            {
                return tagsField;
            }
            set
            {
                tagsField = value;
            }
        }

        /// <remarks/>
        public bool serviceable
        {
            get
            {
                return serviceableField;
            }
            set
            {
                serviceableField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public bool serviceableSpecified
        {
            get
            {
                return serviceableFieldSpecified;
            }
            set
            {
                serviceableFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string icon
        {
            get
            {
                return iconField;
            }
            set
            {
                iconField = value;
            }
        }

        /// <remarks/>
        public packageMetadataRepository repository
        {
            get
            {
                return repositoryField;
            }
            set
            {
                repositoryField = value;
            }
        }

        /// <remarks/>
        public packageMetadataLicense license
        {
            get
            {
                return licenseField;
            }
            set
            {
                licenseField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("packageType", IsNullable = false)]
        public packageMetadataPackageType[] packageTypes
        {
            get
            {
                return packageTypesField;
            }
            set
            {
                packageTypesField = value;
            }
        }

        /// <remarks/>
        public packageMetadataDependencies dependencies
        {
            get
            {
                return dependenciesField;
            }
            set
            {
                dependenciesField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("frameworkAssembly", IsNullable = false)]
        public packageMetadataFrameworkAssembly[] frameworkAssemblies
        {
            get
            {
                return frameworkAssembliesField;
            }
            set
            {
                frameworkAssembliesField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("group", IsNullable = false)]
        public frameworkReferenceGroup[] frameworkReferences
        {
            get
            {
                return frameworkReferencesField;
            }
            set
            {
                frameworkReferencesField = value;
            }
        }

        /// <remarks/>
        public packageMetadataReferences references
        {
            get
            {
                return referencesField;
            }
            set
            {
                referencesField = value;
            }
        }

        /// <remarks/>
        public packageMetadataContentFiles contentFiles
        {
            get
            {
                return contentFilesField;
            }
            set
            {
                contentFilesField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string minClientVersion
        {
            get
            {
                return minClientVersionField;
            }
            set
            {
                minClientVersionField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataRepository
    {
        private string typeField;

        private string urlField;

        private string branchField;

        private string commitField;

        /// <remarks/>
        [XmlAttribute]
        public string type
        {
            get
            {
                return typeField;
            }
            set
            {
                typeField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute(DataType = "anyURI")]
        public string url
        {
            get
            {
                return urlField;
            }
            set
            {
                urlField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string branch
        {
            get
            {
                return branchField;
            }
            set
            {
                branchField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string commit
        {
            get
            {
                return commitField;
            }
            set
            {
                commitField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class contentFileEntries
    {
        private string includeField;

        private string excludeField;

        private string buildActionField;

        private bool copyToOutputField;

        private bool copyToOutputFieldSpecified;

        private bool flattenField;

        private bool flattenFieldSpecified;

        /// <remarks/>
        [XmlAttribute]
        public string include
        {
            get
            {
                return includeField;
            }
            set
            {
                includeField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string exclude
        {
            get
            {
                return excludeField;
            }
            set
            {
                excludeField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string buildAction
        {
            get
            {
                return buildActionField;
            }
            set
            {
                buildActionField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public bool copyToOutput
        {
            get
            {
                return copyToOutputField;
            }
            set
            {
                copyToOutputField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public bool copyToOutputSpecified
        {
            get
            {
                return copyToOutputFieldSpecified;
            }
            set
            {
                copyToOutputFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public bool flatten
        {
            get
            {
                return flattenField;
            }
            set
            {
                flattenField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore]
        public bool flattenSpecified
        {
            get
            {
                return flattenFieldSpecified;
            }
            set
            {
                flattenFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class referenceGroup
    {
        private reference[] referenceField;

        private string targetFrameworkField;

        /// <remarks/>
        [XmlElement("reference")]
        public reference[] reference
        {
            get
            {
                return referenceField;
            }
            set
            {
                referenceField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string targetFramework
        {
            get
            {
                return targetFrameworkField;
            }
            set
            {
                targetFrameworkField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class frameworkReferenceGroup
    {
        private frameworkReference[] frameworkReferenceField;

        private string targetFrameworkField;

        /// <remarks/>
        [XmlElement("frameworkReference")]
        public frameworkReference[] frameworkReference
        {
            get
            {
                return frameworkReferenceField;
            }
            set
            {
                frameworkReferenceField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string targetFramework
        {
            get
            {
                return targetFrameworkField;
            }
            set
            {
                targetFrameworkField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class dependencyGroup
    {
        private dependency[] dependencyField;

        private string targetFrameworkField;

        /// <remarks/>
        [XmlElement("dependency")]
        public dependency[] dependency
        {
            get
            {
                return dependencyField;
            }
            set
            {
                dependencyField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string targetFramework
        {
            get
            {
                return targetFrameworkField;
            }
            set
            {
                targetFrameworkField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataDependencies
    {
        private object[] itemsField;

        /// <remarks/>
        [XmlElement("dependency", typeof(dependency))]
        [XmlElement("group", typeof(dependencyGroup))]
        public object[] Items
        {
            get
            {
                return itemsField;
            }
            set
            {
                itemsField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataFrameworkAssembly
    {
        private string assemblyNameField;

        private string targetFrameworkField;

        /// <remarks/>
        [XmlAttribute]
        public string assemblyName
        {
            get
            {
                return assemblyNameField;
            }
            set
            {
                assemblyNameField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string targetFramework
        {
            get
            {
                return targetFrameworkField;
            }
            set
            {
                targetFrameworkField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataReferences
    {
        private object[] itemsField;

        /// <remarks/>
        [XmlElement("group", typeof(referenceGroup))]
        [XmlElement("reference", typeof(reference))]
        public object[] Items
        {
            get
            {
                return itemsField;
            }
            set
            {
                itemsField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageFile
    {

        private string srcField;

        private string targetField;

        private string excludeField;

        /// <remarks/>
        [XmlAttribute]
        public string src
        {
            get
            {
                return srcField;
            }
            set
            {
                srcField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string target
        {
            get
            {
                return targetField;
            }
            set
            {
                targetField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string exclude
        {
            get
            {
                return excludeField;
            }
            set
            {
                excludeField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [XmlRoot(Namespace = "{0}", IsNullable = false)]
    [Serializable]
    public class package
    {
        private packageMetadata metadataField;

        private packageFile[] filesField;

        /// <remarks/>
        public packageMetadata metadata
        {
            get
            {
                return metadataField;
            }
            set
            {
                metadataField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("file", IsNullable = false)]
        public packageFile[] files
        {
            get
            {
                return filesField;
            }
            set
            {
                filesField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataLicense
    {
        private string typeField;

        private string versionField;

        private string valueField;

        /// <remarks/>
        [XmlAttribute]
        public string type
        {
            get
            {
                return typeField;
            }
            set
            {
                typeField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string version
        {
            get
            {
                return versionField;
            }
            set
            {
                versionField = value;
            }
        }

        /// <remarks/>
        [XmlText]
        public string Value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataPackageType
    {
        private string nameField;

        private string versionField;

        /// <remarks/>
        [XmlAttribute]
        public string name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string version
        {
            get
            {
                return versionField;
            }
            set
            {
                versionField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "{0}")]
    [Serializable]
    public class packageMetadataContentFiles
    {
        private contentFileEntries[] itemsField;

        /// <remarks/>
        [XmlElement("files")]
        public contentFileEntries[] Items
        {
            get
            {
                return itemsField;
            }
            set
            {
                itemsField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class reference
    {
        private string fileField;

        /// <remarks/>
        [XmlAttribute]
        public string file
        {
            get
            {
                return fileField;
            }
            set
            {
                fileField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class frameworkReference
    {
        private string nameField;

        /// <remarks/>
        [XmlAttribute]
        public string name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "{0}")]
    [Serializable]
    public class dependency
    {
        private string idField;

        private string versionField;

        private string includeField;

        private string excludeField;

        /// <remarks/>
        [XmlAttribute]
        public string id
        {
            get
            {
                return idField;
            }
            set
            {
                idField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string version
        {
            get
            {
                return versionField;
            }
            set
            {
                versionField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string include
        {
            get
            {
                return includeField;
            }
            set
            {
                includeField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute]
        public string exclude
        {
            get
            {
                return excludeField;
            }
            set
            {
                excludeField = value;
            }
        }
    }
}
