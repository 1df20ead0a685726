/*
 * Plain property bag with customer, job, layer, format and status fields plus Data, NewLayer and
 * Symbology flags; no behavior.
 */
namespace GalriTia.Model
{
    public class SubmitJobResult
    {
        public string CustomerId { get; set; }
        public bool Data { get; set; }
        public string JobId { get; set; }
        public string LayerName { get; set; }
        public string FileFormat { get; set; }
        public bool NewLayer { get; set; }
        public string Status { get; set; }
        public bool Symbology { get; set; }
        public string UserId { get; set; }
    }
}
