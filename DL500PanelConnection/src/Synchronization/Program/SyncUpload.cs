/*
 * Bundles the four lists that make up one upload: caches, messages, delete commands and update
 * commands. The constructor copies each given list into a list of its own. The properties hand out
 * read-only views, so the contents fixed at construction cannot be changed through this object.
 */
namespace DL500.Panel.Connection.Synchronization.Program
{
    using System.Collections.Generic;

    internal sealed class SyncUpload
    {
        private readonly List<SyncCache> caches = new List<SyncCache>();
        private readonly List<SyncMessage> messages = new List<SyncMessage>();
        private readonly List<SyncCommand> deletes = new List<SyncCommand>();
        private readonly List<SyncCommand2> updates = new List<SyncCommand2>();

        internal SyncUpload(
            IList<SyncCache/*!*/> caches,
            IList<SyncMessage/*!*/> messages,
            IList<SyncCommand/*!*/> deletes,
            IList<SyncCommand2/*!*/> updates
            )
        {
            // Because the lists are copied, later changes to the caller's lists do not reach this
            // upload.
            this.caches.AddRange(caches);
            this.messages.AddRange(messages);
            this.deletes.AddRange(deletes);
            this.updates.AddRange(updates);
        }

        internal IList<SyncCache> Caches
        {
            get
            {
                return this.caches.AsReadOnly();
            }
        }

        internal IList<SyncMessage> Messages
        {
            get
            {
                return this.messages.AsReadOnly();
            }
        }

        internal IList<SyncCommand> Deletes
        {
            get
            {
                return this.deletes.AsReadOnly();
            }
        }

        internal IList<SyncCommand2> Updates
        {
            get
            {
                return this.updates.AsReadOnly();
            }
        }
    }
}
