namespace GalriTia.ViewModel
{
    /// <summary>
    /// Outcome of checking a layer name: a warning still lets the user go on, an error does not.
    /// </summary>
    public enum ValidationState
    {
        Ok,
        Warning,
        Error
    }
}
