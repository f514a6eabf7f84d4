namespace AOLUtils
{
    /// <summary>The versions of the product (internal and external) and the default simulator version.</summary>
    public static class VersionHelper
    {
        /// <summary>The internal version (registry keys, project files).</summary>
        public static string InternalVersion { get { return "12.0"; } }

        /// <summary>The internal version of the previous release (its project files can be migrated).</summary>
        public static string InternalVersionPrevious { get { return "11.1"; } }

        /// <summary>The version shown to users.</summary>
        public static string ExternalVersion { get { return "V12.0"; } }

        /// <summary>The version shown in titles and splash screens.</summary>
        public static string ExternalVersionPrettyEdition { get { return "V12"; } }

        /// <summary>The simulator (Aspen Plus) external version assumed when the project names none.</summary>
        public static string DefaultSimulatorExternalVersion { get { return "V12.0"; } }
    }
}
