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
            sCloneName = "";
            if (!theWinAppContent.ProjectCanBeEdited)
            {
                CannotEdit();
                return "";
            }
            string sErr = AOLGUILogic.CloneAForm(theWinAppContent, sFormName, out sCloneName);
            // the ribbon's graphic lists take the clone in (ObjectChangeEvent "ChangeGraphics")
            if (sErr.Length == 0 && m_EventAggregator != null) GraphicsChange(m_EventAggregator);
            return sErr;
        }

        /// <summary>Tells the views that the graphics changed (ObjectChangeEvent "ChangeGraphics").</summary>
        public static void GraphicsChange(IEventAggregator xEventAggregator)
        {
            xEventAggregator.GetEvent<ObjectChangeEvent>().Publish(new ObjectChangeEventArgs { ObjectType = "ChangeGraphics" });
        }
    }
}
