using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Tags: validation through the CIM-IO devices, tag table imports, database reports.</summary>
    public static partial class AOLGUIUtils
    {
        #region Tag validation
        /// <summary>
        /// Validates tags by reading each through its CIM-IO device: the tags waiting for validation, or
        /// with bAll every tag with a device. Tags.Validated becomes 1 (read) or 0 (failed); iCount =
        /// the number of tags validated (-1 when the project cannot be edited). A summary is shown.
        /// </summary>
        public static string ValidateTags(Window xOwner, bool bAll, out int iCount)
        {
            string sErr = "";
            iCount = 0;
            if (theWinAppContent.TheConfigObj != null && !theWinAppContent.ProjectCanBeEdited)
            {
                iCount = -1;
                CannotEdit();
                return "";
            }
            int nOK;
            sErr = AOLGUILogic.ValidateTags(theWinAppContent, bAll, out iCount, out nOK);
            if (sErr.Length == 0 && iCount > 0)
                AOLMessage.Show(xOwner, iCount.ToString() + " tag(s) validated: " + nOK.ToString() + " read through their CIM-IO device, "
                    + (iCount - nOK).ToString() + " failed.");
            return sErr;
        }
        #endregion

        #region Imports
        /// <summary>
        /// Imports the tags of an ASW tag file (*.atmvo: a ';'-separated table, first line the header,
        /// a TagName column and any of Description, CIMIODevice, CIMIOSource, CIMIOUnit, CIMIOFormat,
        /// DataSource): new tags are added, existing ones updated. bDataChanged = the project database
        /// was changed (also when an error stopped the import half way).
        /// </summary>
        public static string ImportASWFile(Window xOwner, string sFileName, out bool bDataChanged, IEventAggregator xEventAggregator)
        {
            string sErr = ImportTagTable(sFileName, ';', out bDataChanged, xEventAggregator);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Imports the tags of an AOD tag file (*.aodtags.csv: a comma-separated table with the columns
        /// of ImportASWFile). bDataChanged as for ImportASWFile.
        /// </summary>
        public static string ImportAODFile(Window xOwner, string sFileName, out bool bDataChanged, IEventAggregator xEventAggregator)
        {
            string sErr = ImportTagTable(sFileName, ',', out bDataChanged, xEventAggregator);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Adds or updates the tags of a cSep-separated tag table file; the views are told (ObjectChangeEvent "Changes").</summary>
        internal static string ImportTagTable(string sFileName, char cSep, out bool bDataChanged, IEventAggregator xEventAggregator)
        {
            string sErr = AOLGUILogic.ImportTagTable(theWinAppContent, sFileName, cSep, out bDataChanged);
            if (bDataChanged && xEventAggregator != null)
                xEventAggregator.GetEvent<ObjectChangeEvent>().Publish(new ObjectChangeEventArgs { ObjectType = "Changes" });
            return sErr;
        }
        #endregion

        #region Database reports
        /// <summary>
        /// Brings the cache up to date for database report iRptType (a DBReportValues value) and shows
        /// the report in a window.
        /// </summary>
        public static string GenDBReport(short iRptType)
        {
            string sErr = "";
            DataTable dt = null;
            try
            {
                string sFormCaption, sStatus, sContent;
                if ((sErr = AOLGUILogic.BuildDBReport(theWinAppContent, iRptType, out sFormCaption, out sStatus, out sContent)).Length > 0) goto Done;
                if ((sErr = AOLGUILogic.ParseDelimitedText(sContent, '\t', out dt)).Length > 0) goto Done;
                KeepModelessWindow(ShowTableWindow(GetMainShellWindow(), sFormCaption, sStatus, dt, false));
                dt = null;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion
    }
}
