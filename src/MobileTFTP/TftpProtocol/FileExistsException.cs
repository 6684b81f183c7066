/*
 * An exception type that adds no message, data or members to its base.
 */
using System;

namespace MobileTFTP.TftpProtocol
{
    public class FileExistsException : ApplicationException
    {
        public FileExistsException()
        { }
    }
}
