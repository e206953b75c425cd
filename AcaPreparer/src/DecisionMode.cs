namespace AcaPreparer
{
    /// <summary>
    /// What the current run files: a first filing, an additional one, a test drive, a reprint or
    /// corrections.
    /// </summary>
    public enum DecisionMode
    {
        Unknown,
        Filing,
        Additional,
        TestDrive,
        Reprint,
        Correction
    }
}
