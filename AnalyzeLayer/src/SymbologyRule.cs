namespace AnalyzeLayer
{
    /// <summary>
    /// One rule of a style: which features it draws and how.
    /// </summary>
    public class SymbologyRule
    {
        public string Name { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// The attribute the filter reads; null gives a rule without a filter, for every feature.
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// The value the field must equal; null for a range.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The range a class break draws: above Minimum (or from it, when MinimumIncluded) up to
        /// and including Maximum.
        /// </summary>
        public double Minimum { get; set; }
        public bool MinimumIncluded { get; set; }
        public double Maximum { get; set; }

        /// <summary>
        /// True for the rule that draws the features no other rule draws.
        /// </summary>
        public bool IsDefault { get; set; }

        public Symbolizer Symbolizer { get; set; }
    }
}
