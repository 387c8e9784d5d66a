/*
 * Builds download URLs and file names for .unitypackage files in one of two layouts, chosen by
 * PackageType. A factory method fixes the base URL and the type. The fluent setters then fill in
 * the component name and version, which BuildUrl and GetFileName read. Both of those throw until
 * the name and the version are non-empty.
 */
using System;

namespace MidaVex.Setting
{
    internal class UnityPackageUrlBuilder
    {
        private string baseUrl;
        private string fileExtension = ".unitypackage";

        private string componentName;
        private string version;

	    /// <summary>
	    /// Set only by the two factory methods, and selects which URL and file-name layout is used.
	    /// </summary>
	    private PackageType type;

        /// <summary>
        /// Private, so every instance comes from a factory method and already has a base URL and a
        /// type.
        /// </summary>
        private UnityPackageUrlBuilder(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public static UnityPackageUrlBuilder FirebaseBuilder()
        {
            UnityPackageUrlBuilder builder = new UnityPackageUrlBuilder("https://dl.google.com/firebase/sdk/unity/dotnet4/");
            builder.type = PackageType.Firebase;
            return builder;
        }

        public static UnityPackageUrlBuilder GitHubBuilder()
        {
            UnityPackageUrlBuilder builder = new UnityPackageUrlBuilder("https://github.com/googlesamples/unity-jar-resolver/raw/");
            builder.type = PackageType.EDM;
            return builder;
        }

        /// <summary>
        /// Returns this so the calls chain, e.g.
        /// FirebaseBuilder().SetComponentName(name).SetVersion(version).BuildUrl().
        /// </summary>
        public UnityPackageUrlBuilder SetComponentName(string componentName)
        {
            this.componentName = componentName;
            return this;
        }

        public UnityPackageUrlBuilder SetVersion(string version)
        {
            this.version = version;
            return this;
        }

        public string BuildUrl()
        {
            // An empty string counts as unset here, so SetVersion("") still leads to the
            // exception.
            if (string.IsNullOrEmpty(componentName) || string.IsNullOrEmpty(version))
            {
                throw new System.InvalidOperationException("Component name and version must be set.");
            }

            // The EDM layout uses the version twice: component "pkg" with version "1.2.3" gives
            // "v1.2.3/pkg-1.2.3.unitypackage" after the base URL. The Firebase layout instead
            // gives "pkg_1.2.3.unitypackage".
            if (type == PackageType.EDM)
            {
                // "https://github.com/googlesamples/unity-jar-resolver/raw/v1.2.191/external-dependency-manager-1.2.191.unitypackage"
		        return baseUrl + "v" + version + "/" + componentName + "-" + version + fileExtension;
            }
            else if (type == PackageType.Firebase)
            {
                // "https://dl.google.com/firebase/sdk/unity/dotnet4/FirebaseApp_8.14.1.unitypackage"
                return baseUrl  + componentName + "_" + version + fileExtension;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same rules as BuildUrl without the base URL and folder, so the result equals
        /// the last path segment of the built URL.
        /// </summary>
        public string GetFileName()
        {
            if (string.IsNullOrEmpty(componentName) || string.IsNullOrEmpty(version))
            {
                throw new System.InvalidOperationException("Component name and version must be set.");
            }

            if (type == PackageType.EDM)
            {
                return componentName + "-" + version + fileExtension;
            }
            else if (type == PackageType.Firebase)
            {
                return componentName + "_" + version + fileExtension;
            }
            else
            {
                return string.Empty;
            }
        }


        public enum PackageType
        {
            EDM,
            Firebase
        }



    }
}
