/*
 * Carries one last_activity number read from a JSON reply.
 */
namespace Galtetec.Core.Models
{
    public class LastActivityResult
    {
        public double last_activity { get; set; }
    }
}
