using System;
using System.Diagnostics;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// Application facts: product names, copyright years, window titles, simulator names, and the
    /// solution state of the EO model that the client last pulled from the data server.
    /// </summary>
    public static class AppUtils
    {
        #region Settable state
        /// <summary>The model type of the EO model, as the data server last reported it.</summary>
        public static short m_EOModelType = 0;
        /// <summary>The solution mode of case 1 of the EO model.</summary>
        public static short m_Case1_Solution_Mode = 0;
        /// <summary>The solution mode of case 2 of the EO model.</summary>
        public static short m_Case2_Solution_Mode = 0;
        /// <summary>The solution mode of case 1 reported by HYSYS EO.</summary>
        public static string m_HEOCase1_Solution_Mode = "";
        /// <summary>The solution mode of case 2 reported by HYSYS EO.</summary>
        public static string m_HEOCase2_Solution_Mode = "";
        #endregion

        #region Names
        /// <summary>The short product name.</summary>
        public static string ProductName { get { return "AlbeDex"; } }

        /// <summary>The product name with the maker.</summary>
        public static string ProductFullName { get { return "BelneLia AlbeDex"; } }

        /// <summary>The full product name with the version edition.</summary>
        public static string ProductFullNamePrettyEdition { get { return ProductFullName + " " + VersionHelper.ExternalVersionPrettyEdition; } }

        /// <summary>The product name of the product family ("BelneLia One") with the version edition.</summary>
        public static string ProductFullNamePrettyEditionWithA1 { get { return "BelneLia One " + ProductName + " " + VersionHelper.ExternalVersionPrettyEdition; } }

        /// <summary>The name of the project manager application.</summary>
        public static string ProjectManagerName { get { return ProductName + " Project Manager"; } }

        /// <summary>The first year of the copyright.</summary>
        public static string CopyRightFrom { get { return "2008"; } }

        /// <summary>The last year of the copyright.</summary>
        public static string CopyRightTo { get { return "2025"; } }
        #endregion

        #region Methods
        /// <summary>The window title of a client connected to sProjectName on sServerName.</summary>
        public static string GetAOlClientTitle(string sProjectName, string sServerName)
        {
            string sTitle = ProductFullNamePrettyEditionWithA1;
            if (!string.IsNullOrEmpty(sProjectName))
            {
                sTitle = sProjectName + " - " + sTitle;
                if (!string.IsNullOrEmpty(sServerName)) sTitle += " [" + sServerName + "]";
            }
            return sTitle;
        }

        /// <summary>The name of the simulator of a model type (a ModelTypeEnum value).</summary>
        public static string GetSimulatorName(short nModelType, out string sSimulatorName)
        {
            string sErr = "";
            sSimulatorName = "";
            try
            {
                ModelTypeEnum eType = (ModelTypeEnum)nModelType;
                if (eType == ModelTypeEnum.ASPENPLUS || eType == ModelTypeEnum.AspenPlus || eType == ModelTypeEnum.Aspen_Plus || eType == ModelTypeEnum.CUSTOM_AO)
                    sSimulatorName = "Aspen Plus";
                else if (eType == ModelTypeEnum.ASPENPLUS_DYNAMIC)
                    sSimulatorName = "Aspen Plus Dynamics";
                else if (eType == ModelTypeEnum.HYSYS || eType == ModelTypeEnum.HYSYS_DYNAMIC || eType == ModelTypeEnum.HYSYS_IO || eType == ModelTypeEnum.ACCEnhanced)
                    sSimulatorName = "HYSYS";
                else if (eType == ModelTypeEnum.ACM)
                    sSimulatorName = "Aspen Custom Modeler";
                else
                    sErr = "No simulator is known for the model type " + nModelType.ToString() + ".";
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>The call stack of the caller (file and line where known).</summary>
        public static string GetCallStack(out string sCallStack)
        {
            string sErr = "";
            sCallStack = "";
            try
            {
                sCallStack = new StackTrace(1, true).ToString();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        #endregion
    }
}
