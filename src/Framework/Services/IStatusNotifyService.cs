using System;

namespace Lorvivo.XmlDataEntry.Framework.Services
{
    /// <summary>
    /// Keeps one current status message that can be replaced and later reset to the default.
    /// </summary>
    public interface IStatusNotifyService
    {
        /// <summary>
        /// Bump the status message to something that is not the default.
        /// </summary>
        /// <param name="sender">Entity that is changing the status.</param>
        /// <param name="status">New status.</param>
        /// <remarks>This methods can be used by interested parties 
        /// to display the current status to the user.</remarks>
        void Bump(Object sender, String status);

        /// <summary>
        /// Revert to the default status after a status has been bumped.
        /// </summary>
        /// <param name="sender">The owner of current status; only owners can revert to default.</param>
        void UnBump(Object sender);
    }
}
