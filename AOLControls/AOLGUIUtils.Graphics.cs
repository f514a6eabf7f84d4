using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Graphics (end-user forms): adding, deleting and cloning.</summary>
    public static partial class AOLGUIUtils
    {
        /// <summary>The name a new graphic gets: "Graphic", "Graphic2" ... whichever is free.</summary>
        private const string NewGraphicBaseName = "Graphic";

        /// <summary>The shell's event aggregator (OneTimeInitialization), null before; the graphics in design publish the palette queries on it.</summary>
        internal static IEventAggregator EventAggregator { get { return m_EventAggregator; } }

        /// <summary>
        /// Adds a graphic named sGraphicsName (a free "GraphicN" name when it is empty; the name used
        /// comes back in sGraphicsName) and adds its node to the graphics tree.
        /// </summary>
        public static string AddNewGraphic(Window xOwner, IEventAggregator xEventAggregator, ref string sGraphicsName, IAOLMainWindow xMainWindow)
        {
            string sErr = "";
            try
            {
                if (theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Done;
                }
                if (!theWinAppContent.ProjectCanBeEdited)
                {
                    CannotEdit();
                    goto Done;
                }
                List<string> lstForm;
                if ((sErr = theWinAppContent.GetFormList(out lstForm)).Length > 0) goto Done;
                string sName = string.IsNullOrWhiteSpace(sGraphicsName) ? AOLGUILogic.GetNewName(NewGraphicBaseName, lstForm) : sGraphicsName.Trim();
                int iFID;
                if ((sErr = theWinAppContent.AddAForm(theWinAppContent.Pw, sName, out iFID)).Length > 0) goto Done;
                sGraphicsName = sName;
                xEventAggregator.GetEvent<AOLUpdateUserUINodeEvent>().Publish(new AOLUpdateUserUINodeEventArgs { Type = "AddNew", SFileName = sName });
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

        /// <summary>
        /// Deletes graphic sFormName after the user confirms; its screens are closed (ObjectDeleteEvent
        /// "DeleteGraphic"), its tree node removed, and the graphic lists rebuilt.
        /// </summary>
        public static string DeleteGraphic(Window xOwner, string sFormName, IEventAggregator xEventAggregator, IAOLMainWindow xMainWindow)
        {
            string sErr = "";
            try
            {
                if (!theWinAppContent.ProjectCanBeEdited)
                {
                    CannotEdit();
                    goto Done;
                }
                if (MessageBox.Show(xOwner, string.Format(AOLLocalization.Properties.Resources.DeleteForm, sFormName) + "?", AOLConstants.MSG_TITLE,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) goto Done;
                if ((sErr = theWinAppContent.DeleteAForm(theWinAppContent.Pw, sFormName)).Length > 0) goto Done;
                xEventAggregator.GetEvent<ObjectDeleteEvent>().Publish(new ObjectDeleteEventArgs { ObjectType = "DeleteGraphic", Name = sFormName });
                xEventAggregator.GetEvent<AOLUpdateUserUINodeEvent>().Publish(new AOLUpdateUserUINodeEventArgs { Type = "Delete", SFileName = sFormName });
                GraphicsChange(xEventAggregator);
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

        /// <summary>
        /// Copies graphic sFormName into a new graphic "Copy of ..." (its attributes, tags, labels,
        /// images, buttons, grids and conditional displays); sCloneName = the new graphic's name.
        /// </summary>
        public static string CloneAForm(string sFormName, out string sCloneName)
        {
            string sErr = "";
            sCloneName = "";
            try
            {
                if (!theWinAppContent.ProjectCanBeEdited)
                {
                    CannotEdit();
                    goto Done;
                }
                List<string> lstForm;
                if ((sErr = theWinAppContent.GetFormList(out lstForm)).Length > 0) goto Done;
                int iOldFID, iNewFID;
                if ((sErr = theWinAppContent.GetFIDByName(sFormName, out iOldFID)).Length > 0) goto Done;
                if (iOldFID == 0)
                {
                    sErr = AOLLocalization.Properties.Resources.FailedToRetrieveFormIDForGivenFormName;
                    goto Done;
                }
                string sName = AOLGUILogic.GetCopyName(sFormName, lstForm);
                if ((sErr = theWinAppContent.AddAForm(theWinAppContent.Pw, sName, out iNewFID)).Length > 0) goto Done;
                List<KeyValuePair<string, object[]>> lstSQL;
                if ((sErr = AOLGUILogic.BuildCloneFormSQL(iOldFID, iNewFID, out lstSQL)).Length > 0) goto Done;
                if ((sErr = theWinAppContent.TheConfigObj.ExecuteCommands(theWinAppContent.Pw, lstSQL.ConvertAll(kv => kv.Key).ToArray(), lstSQL.ConvertAll(kv => kv.Value).ToArray())).Length > 0) goto Done;
                if ((sErr = theWinAppContent.TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0) goto Done;
                if ((sErr = theWinAppContent.CompleteFormUpdate()).Length > 0) goto Done;
                sCloneName = sName;
                // the ribbon's graphic lists take the clone in (ObjectChangeEvent "ChangeGraphics")
                if (m_EventAggregator != null) GraphicsChange(m_EventAggregator);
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

        /// <summary>Tells the views that the graphics changed (ObjectChangeEvent "ChangeGraphics").</summary>
        public static void GraphicsChange(IEventAggregator xEventAggregator)
        {
            xEventAggregator.GetEvent<ObjectChangeEvent>().Publish(new ObjectChangeEventArgs { ObjectType = "ChangeGraphics" });
        }
    }
}
