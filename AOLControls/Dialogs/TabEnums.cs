// The tab enums of the import and export dialogs. They are in namespace AOLUtils because the shell
// names AOLExportTabEnum unqualified in MainWindow.GeneralCommands.xaml.cs, whose only own usings are AOLUtils and
// BelneLia.Visualisation.CommonShell; AOLImportTabEnum stays beside it.
namespace AOLUtils
{
    /// <summary>The tab frmExport opens on (frmExport.InitialActiveTab).</summary>
    public enum AOLExportTabEnum
    {
        /// <summary>Tags with their CIM-IO connection.</summary>
        AOLExportTabConnectivity = 0,
        /// <summary>The variables of one model.</summary>
        AOLExportTabVariable = 1,
        /// <summary>The variables of all models with their source tags.</summary>
        FoundationEngineering = 2
    }

    /// <summary>The tab frmImport opens on (frmImport.InitialActiveTab).</summary>
    public enum AOLImportTabEnum
    {
        /// <summary>Tags with any of their fields.</summary>
        HYSTs = 0,
        /// <summary>Tags with their CIM-IO connection.</summary>
        AOLImportTabConnectivity = 1,
        /// <summary>The variables of one model.</summary>
        AOLImportTabVariable = 2
    }
}
