namespace AcaPreparer
{
    /// <summary>
    /// Why the wizard is opened: a first filing, an additional filing, or corrections of what was
    /// filed. Kept as text in the audit file's PREPARERMODE entry.
    /// </summary>
    public enum PreparerMode
    {
        Filing,
        Additional,
        Correction
    }
}
