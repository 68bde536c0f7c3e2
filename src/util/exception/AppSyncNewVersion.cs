/*
 * Exception type that can carry a version string alongside its message.
 */
using System;

using JalvaTor.Framework.exception;

namespace JalvaTor.ST1UZ.util.exception
{
    public class AppSyncNewVersion : AppException
    {
        /// <summary>
        /// Stays null for every constructor except the message-and-version one, so callers should
        /// check it before use.
        /// </summary>
        public readonly string NewVerion;
        
        public AppSyncNewVersion(string message) : base(message) {
        }

        public AppSyncNewVersion(string message, Exception ex) : base(message, ex) {
        }
        public AppSyncNewVersion(Exception ex) : base(ex) {
        }

        public AppSyncNewVersion(string message, string newVerion) : base(message)
        {
            NewVerion = newVerion;
        }
    }
}
