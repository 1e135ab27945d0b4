using System;

namespace Galtetec.Core.ViewModels
{
    // types of fils that can be attached to task
    public enum FileType
    {
        /// <summary>
        /// Enum order sets the underlying numbers, so insert new types only at the end.
        /// </summary>
        Photo,          // jpeg file
        Video,          //mp4
        Audio,          //m4a
        Document,       // any files
        Geolocation     // not in use for Version 1
    }
}
