/*
 * Envelope for a file-view reply: a status string and a result holding an href and an integer
 * time.
 */
namespace Galtetec.Core.Models
{
    public class ViewFileModel
    {
        public string status { get; set; }
        public ViewFileResultModel result { get; set; }
    }

    public class ViewFileResultModel
    {
        public string href { get; set; }
        public int time { get; set; }
    }
}
