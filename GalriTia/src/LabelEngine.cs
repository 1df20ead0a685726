namespace GalriTia
{
    /// <summary>
    /// The label engine a map places its labels with, as AnalyzeMap tells it.
    /// </summary>
    public enum LabelEngine
    {
        Standard,
        Maplex,
        Unknown
    }
}
