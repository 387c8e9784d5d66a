/*
 * Edits a dependencies XML file whose root element holds androidPackages and iosPods lists: it
 * adds, updates and removes entries and writes the file back to SettingManager's absolute path.
 * The file is parsed lazily on the first access of Document, and that one in-memory tree is then
 * shared by every method, so edits from several calls build up in it. Android entries are matched
 * on the middle part of a colon-separated spec, and iOS pods on their exact name.
 * SaveAndImportDependenciesXML writes the tree and then has the asset database reimport the file
 * by its project-relative path.
 */
using System;
using System.Xml;
using MidaVex.Core;
using UnityEditor;

namespace MidaVex.Setting
{
    internal static class DependenciesMod
    {
        private static readonly string TAG = nameof(DependenciesMod);
        /// <summary>
        /// Cached parsed file; null until a load succeeds.
        /// </summary>
        private static XmlDocument document;
        /// <summary>
        /// A failed load leaves the field null, so every later access tries to read the file again.
        /// </summary>
        public static XmlDocument Document => document ?? (document = LoadDependenciesXML(SettingManager.MidaVexDependenciesAbsolutePath));

        private static XmlDocument LoadDependenciesXML(string dependenciesPath)
        {
            try
            {
                var xmlDocument = new XmlDocument();
                // Load throws on a missing file or malformed XML; the exception is logged and null
                // is returned, so it does not propagate to the caller.
                xmlDocument.Load(dependenciesPath);
                return xmlDocument;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return null;
            }
        }
        
        /// <summary>
        /// The spec is expected as "group:artifact:" with a trailing colon, because the stored
        /// value is spec + version. For example, spec "g:a:" with version "1.2" stores "g:a:1.2". A
        /// spec with no colon throws at the index below.
        /// </summary>
        public static void AddAndroidPackage(string spec, string version, string repository = null)
        {
            GameLog.Verbose(TAG, $"AddAndroidPackage({spec})");

            var xmlDependencies = Document.FindChildNode("dependencies");
            var xmlAndroidPackages = xmlDependencies.FindChildNode("androidPackages");
            var xmlAndroidPackageList = xmlAndroidPackages.SelectNodes("androidPackage");
            var alreadyExists = false;
        
            // Only the first entry whose artifact part matches is updated, then the loop breaks.
            foreach (XmlNode androidPackage in xmlAndroidPackageList)
            {
                var specAttr = androidPackage.Attributes.GetNamedItem("spec") as XmlAttribute;
                if (specAttr == null)
                    continue;

                // Example: "g:a:" splits into "g", "a" and "". Only the part at index 1 is
                // compared, case-sensitively, with the same part of the stored spec.
                var specSplit = spec.Split(':');
                var specAttrSplit = specAttr.Value.Split(':');
            
                if (string.Equals(specSplit[1], specAttrSplit[1]))
                {
                    alreadyExists = true;
                    // Index 2 of the stored spec is its version. When it differs, the whole spec
                    // is rewritten. For example, stored "g:a:1.0" with spec "g:a:" and version
                    // "1.2" becomes "g:a:1.2".
                    if (!string.Equals(version, specAttrSplit[2]))
                    {
                        specAttr.Value = spec + version;
                    }
                    
                    // A repository is only added or overwritten, never removed: an empty
                    // repository leaves any existing repositories element as it is.
                    if (!string.IsNullOrEmpty(repository))
                    {
                        var xmlRepositories = androidPackage.FindChildNode("repositories");
                        if (xmlRepositories == null)
                        {
                            xmlRepositories = Document.CreateElement("repositories");
                            androidPackage.AppendChild(xmlRepositories);
                        }
                        // Only the first repository child is reused and has its text replaced; any
                        // further repository children are left alone.
                        var xmlRepository = xmlRepositories.FindChildNode("repository");
                        if (xmlRepository == null)
                        {
                            xmlRepository = Document.CreateElement("repository");
                            xmlRepositories.AppendChild(xmlRepository);
                        }
                        xmlRepository.InnerText = repository;
                    }
                    
                    // The file is written as soon as a match is handled, whether or not a value
                    // changed.
                    Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
                    break;
                }
            }

            // No entry with that artifact exists, so a new androidPackage with the full spec is
            // appended. It gets a repositories/repository child only when a repository is given.
            if (!alreadyExists)
            {
                if (string.IsNullOrEmpty(repository))
                {
                    XmlElement androidPackageElement = Document.CreateElement("androidPackage");
                    androidPackageElement.SetAttribute("spec", spec + version);
                    xmlAndroidPackages.AppendChild(androidPackageElement);
                }
                else
                {
                    XmlElement androidPackageElement = Document.CreateElement("androidPackage");
                    androidPackageElement.SetAttribute("spec", spec + version);
                    xmlAndroidPackages.AppendChild(androidPackageElement);
                
                    XmlNode xmlRepositories = Document.CreateElement("repositories");
                    XmlNode xmlRepository = Document.CreateElement("repository");
                    xmlRepository.InnerText = repository;
                    xmlRepositories.AppendChild(xmlRepository);
                    androidPackageElement.AppendChild(xmlRepositories);
                }
                
                Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
            }
        }

        /// <summary>
        /// Matches on the part at index 1 of the colon-separated spec, ignoring case, and stops at
        /// the first match.
        /// </summary>
        public static void RemoveAndroidPackage(string spec)
        {
            GameLog.Verbose(TAG, $"RemoveAndroidPackage({spec})");

            var xmlDependencies = Document.FindChildNode("dependencies");
            var xmlAndroidPackages = xmlDependencies.FindChildNode("androidPackages");
            var xmlAndroidPackageList = xmlAndroidPackages.SelectNodes("androidPackage");
            foreach (XmlNode androidPackage in xmlAndroidPackageList)
            {
                var specAttr = androidPackage.Attributes.GetNamedItem("spec") as XmlAttribute;
                if (specAttr == null) 
                    continue;

                var specSplit = spec.Split(':');
                var specAttrSplit = specAttr.Value.Split(':');
            
                if (string.Equals(specSplit[1], specAttrSplit[1], StringComparison.OrdinalIgnoreCase))
                {
                    var xmlParent = androidPackage.ParentNode;
                    xmlParent.RemoveChild(androidPackage); 
                    return;
                }
            }
            
            Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
        }

        /// <summary>
        /// Pods are matched by exact, case-sensitive name. Entries lacking a name or a version
        /// attribute are skipped.
        /// </summary>
        public static void AddIosPod(string name, string version, bool addToAllTargets = false)
        {
            GameLog.Verbose(TAG, $"AddIosPod({name})");
            var xmlDependencies = Document.FindChildNode("dependencies");
            var xmlIosPods = xmlDependencies.FindChildNode("iosPods");
            var xmlIosPodList = xmlIosPods.SelectNodes("iosPod");
            var alreadyExists = false;

            foreach (XmlNode iosPod in xmlIosPodList)
            {
                var nameAttr = iosPod.Attributes.GetNamedItem("name") as XmlAttribute;
                var versionAttr = iosPod.Attributes.GetNamedItem("version") as XmlAttribute;
                var addToAllTargetAttr = iosPod.Attributes.GetNamedItem("addToAllTargets") as XmlAttribute;

                if (nameAttr == null || versionAttr == null)
                    continue;

                if (string.Equals(name, nameAttr.Value))
                {
                    alreadyExists = true;
                    // An existing pod keeps its element; only its version attribute is replaced.
                    if (!string.Equals(version, versionAttr.Value))
                    {
                        versionAttr.Value = version;
                    }
                    // addToAllTargets is only ever set to "true" here. Passing false leaves an
                    // existing attribute unchanged.
                    if (addToAllTargets)
                    {
                        if (addToAllTargetAttr == null)
                        {
                            XmlAttribute xmlAttr = Document.CreateAttribute("addToAllTargets");
                            xmlAttr.Value = "true";
                            iosPod.Attributes.Append(xmlAttr);
                        }
                        else
                        {
                            addToAllTargetAttr.Value = "true";
                        }
                    }
                    // Saves and returns at the first match, so later entries with the same name
                    // are not touched.
                    Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
                    return;
                }
            }

            if (!alreadyExists)
            {
                // New pod element carrying the name, the version and, when asked for,
                // addToAllTargets="true".
                XmlElement iOSPodElement = Document.CreateElement("iosPod");
                iOSPodElement.SetAttribute("name", name);
                iOSPodElement.SetAttribute("version", version);
                if (addToAllTargets)
                {
                    iOSPodElement.SetAttribute("addToAllTargets", "true");
                }
                xmlIosPods.AppendChild(iOSPodElement);
            }
            
            Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
        }

        /// <summary>
        /// Removes the first pod with exactly that name; pods missing a name or a version attribute
        /// are skipped.
        /// </summary>
        public static void RemoveIosPod(string name)
        {
            GameLog.Verbose(TAG, $"RemoveIosPod({name})");
            
            var xmlDependencies = Document.FindChildNode("dependencies");
            var xmlIosPods = xmlDependencies.FindChildNode("iosPods");
            var xmlIosPodList = xmlIosPods.SelectNodes("iosPod");
            foreach (XmlNode iosPod in xmlIosPodList)
            {
                var specNameAttr = iosPod.Attributes.GetNamedItem("name") as XmlAttribute;
                var specVersionAttr = iosPod.Attributes.GetNamedItem("version") as XmlAttribute;
                if (specNameAttr == null || specVersionAttr == null) 
                    continue;
            
                if (string.Equals(name, specNameAttr.Value))
                {
                    var xmlParent = iosPod.ParentNode;
                    xmlParent.RemoveChild(iosPod); 
                    return;
                }
            }
            
            Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
        }
    
        /// <summary>
        /// Meant to follow a batch of edits: it writes the shared document, then reimports the file
        /// so the editor reads the new contents.
        /// </summary>
        public static void SaveAndImportDependenciesXML()
        {
            GameLog.Verbose(TAG, $"SaveAndImportDependenciesXML");
            
            Document.Save(SettingManager.MidaVexDependenciesAbsolutePath);
            AssetDatabase.ImportAsset(SettingManager.MidaVexDependenciesRelativePath);
        }
    }
}
