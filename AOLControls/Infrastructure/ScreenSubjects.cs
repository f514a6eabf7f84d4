using AlbeDex.WindowsClientAppContent;

namespace BelneLia.AlbeDex.Infrastructure
{
    /// <summary>What a configuration screen shows: the page kind (ScreenType, e.g. Tags or UserGUIRTChild), the object (Name) and its node text.</summary>
    public class ShowFormArgs
    {
        public string Name { get; set; } = "";
        public string NodeText { get; set; } = "";
        public string ScreenType { get; set; } = "";
    }

    /// <summary>
    /// The subject of a configuration or run-time screen: the node Key (Models, Tags, Status ...) and
    /// the page to show. Two subjects naming the same page and object are the same screen.
    /// </summary>
    public class ConfigurationScreenSubject
    {
        public string Key { get; set; } = "";
        public ShowFormArgs ShowFormArgs { get; set; }

        public override string ToString()
        {
            return Key + "|" + (ShowFormArgs == null ? "" : ShowFormArgs.ScreenType + "|" + ShowFormArgs.Name);
        }
    }

    /// <summary>The keys of the shell's screen factories.</summary>
    public static class AOLwnScreenFactoryKeys
    {
        /// <summary>The start page (the main window also finds its tab by this key).</summary>
        public const string AOLStartUsingScreenFactory = "StartPageScreenFactory";
        public const string AOLRecentScreenFactory = "AOLRecentScreenFactory";
        public const string BrowserScreenFactory = "BrowserScreenFactory";

        /// <summary>The configuration screens (the key the client library names).</summary>
        public static string AOLConfigurationScreenFactory
        {
            get { return WinAppContent.AOLConfigurationScreenFactory; }
        }

        /// <summary>The run-time screens (the key the client library names).</summary>
        public static string AOLRunTimeScreenFactory
        {
            get { return WinAppContent.AOLRunTimeScreenFactory; }
        }
    }
}

namespace BelneLia.AlbeDex.Infrastructure
{
    using System;
    using System.Reflection;
    using AOLUtils;
    using BelneLia.AlbeDex.UI.Infrastructure;

    /// <summary>The kinds of configuration and run-time screens (ShowFormArgs.ScreenType) and how a node of the node model maps to them.</summary>
    public static class AOLScreenTypes
    {
        public const string ProjectOverview = "Project_Overview";
        public const string Models = "Models";
        public const string ModelsOverview = "Models_Overview";
        public const string Schedule = "Schedule";
        public const string Tags = "Tags";
        public const string VariableTagMapping = "Variable_Tag_Mapping";
        public const string Graphics = "Graphics";
        public const string UserGUIChild = "UserGUIChild";
        public const string UserGUIRTChild = AOLConstants.UserGUIRTChild;
        public const string Status = "Status";

        /// <summary>
        /// The screen subject of a node: Models (a model: its overview), Schedule, Variable_Tag_Mapping, Tags,
        /// Graphics (a graphic: its design; none: the project overview at the graphics), Run_Time (the status screen).
        /// </summary>
        public static string GetSubject(AOLShowSpecNode theNode, out ConfigurationScreenSubject theSubject)
        {
            string sErr = "";
            theSubject = null;
            try
            {
                string sName = theNode.ModelName ?? "";
                string sType;
                switch (theNode.NodeName ?? "")
                {
                    case "Models": sType = sName.Length > 0 ? ModelsOverview : Models; break;
                    case "Schedule": sType = Schedule; break;
                    case "Variable_Tag_Mapping": sType = VariableTagMapping; break;
                    case "Tags": sType = Tags; break;
                    case "Graphics": sType = sName.Length > 0 ? UserGUIChild : ProjectOverview; break;
                    case "Run_Time": sType = Status; break;
                    case "":
                    case "Project": sType = ProjectOverview; break;
                    default:
                        sErr = "Unknown node '" + theNode.NodeName + "'.";
                        goto Cleanup;
                }
                theSubject = new ConfigurationScreenSubject
                {
                    Key = sType == Status ? "Status" : sType == ProjectOverview ? "Project" : theNode.NodeName,
                    ShowFormArgs = new ShowFormArgs { Name = sName, NodeText = sName.Length > 0 ? sName : (theNode.NodeName ?? ""), ScreenType = sType }
                };
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>The tab header of a screen: "X Overview" (X the model name without its extension), "X [Design]", "X [RunTime]", or the node's text.</summary>
        public static string GetHeader(ShowFormArgs theArgs)
        {
            string sName = theArgs.Name ?? "";
            switch (theArgs.ScreenType)
            {
                case ModelsOverview: return (sName.LastIndexOf(".") > -1 ? sName.Remove(sName.LastIndexOf(".")) : sName) + " " + AOLLocalization.Properties.Resources.Overview;
                case UserGUIChild: return sName + " [Design]";
                case UserGUIRTChild: return sName + " [RunTime]";
                case ProjectOverview: return AppContentBase.ProjectName.Length > 0 ? AppContentBase.ProjectName : "Project";
                case VariableTagMapping: return "Variable/Tag Mapping";
                case Status: return "Run Time";
                default: return theArgs.ScreenType;
            }
        }
    }
}
