namespace AOLUtils
{
    /// <summary>State of the process data (PD) link shared by the client.</summary>
    public static class PDUtils
    {
        /// <summary>
        /// The data server's signal telling whether the PD backup is in use for reading
        /// (0 = no, otherwise yes); the client copies it from its signal array and passes it on
        /// when it reads DCS values.
        /// </summary>
        public static float m_PDBackupInUseForReading = 0f;
    }
}
