using System;

namespace AOLUtils
{
    /// <summary>Type helpers: the model type of a model (file) name.</summary>
    public static class TypeUtils
    {
        /// <summary>The value GetModelType gives for a name whose extension names no simulator.</summary>
        public const short UnknownModelType = -1;

        /// <summary>
        /// The model type (a ModelTypeEnum value) of a model, from the extension of its file name or
        /// path: .bkp/.apw/.apwz/.inp Aspen Plus, .dynf Aspen Plus Dynamics, .hsc HYSYS, .acmf ACM;
        /// any other extension gives UnknownModelType.
        /// </summary>
        public static short GetModelType(string sModelName)
        {
            string sName = (sModelName ?? "").Trim();
            int iDot = sName.LastIndexOf('.');
            string sExt = iDot >= 0 && iDot > sName.LastIndexOfAny(new char[] { '\\', '/' }) ? sName.Substring(iDot).ToLowerInvariant() : "";
            switch (sExt)
            {
                case ".bkp":
                case ".apw":
                case ".apwz":
                case ".inp":
                    return (short)ModelTypeEnum.ASPENPLUS;
                case ".dynf":
                    return (short)ModelTypeEnum.ASPENPLUS_DYNAMIC;
                case ".hsc":
                    return (short)ModelTypeEnum.HYSYS;
                case ".acmf":
                    return (short)ModelTypeEnum.ACM;
                default:
                    return UnknownModelType;
            }
        }
    }
}
