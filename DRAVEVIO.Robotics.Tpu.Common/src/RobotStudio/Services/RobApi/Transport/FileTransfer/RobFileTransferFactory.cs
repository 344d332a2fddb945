using System;
using System.Net;
using System.Threading;

namespace RobotStudio.Services.RobApi.Transport.FileTransfer
{
    public static class RobFileTransferFactory
    {
        /// <summary>
        /// A file transfer over the controller's web services at address. The caller awaits each
        /// transfer, so nothing is posted to its synchronization context.
        /// </summary>
        public static IRobFileTransfer CreateRwsFileTransfer(string address, NetworkCredential credential, SynchronizationContext synchronizationContext)
        {
            return new RwsFileTransfer(new Uri(address), credential.UserName + ":" + credential.Password);
        }
    }
}
