/*
 * Holds a list of events and a remaining count.
 */
using System.Collections.Generic;

namespace Galtetec.Core.Models
{
    public class Feed
    {
        public List<Event> Events { get; set; }
        public int Remain { get; set; }
    }
}
