using System;

namespace Galtetec.Core.Exceptions
{
    /// <summary>
    /// Thrown by the file service when an attachment exceeds the upload limit.
    /// </summary>
    public class FileIsTooLargeException : Exception
    {
        public FileIsTooLargeException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown by the file service when the server refuses an upload for lack of storage.
    /// </summary>
    public class NotEnoughStorageException : Exception
    {
        public NotEnoughStorageException(string message) : base(message)
        {
        }
    }
}
