using System.Collections.Generic;

namespace AnalyzeLayer
{
    /// <summary>
    /// The style of one layer as AnalyzeMap reads it and SLDFile writes it: its rules, in drawing
    /// order.
    /// </summary>
    public class Symbology
    {
        public Symbology()
        {
            Rules = new List<SymbologyRule>();
        }

        /// <summary>
        /// One rule per renderer class; a default rule, if any, comes last.
        /// </summary>
        public List<SymbologyRule> Rules { get; private set; }
    }
}
