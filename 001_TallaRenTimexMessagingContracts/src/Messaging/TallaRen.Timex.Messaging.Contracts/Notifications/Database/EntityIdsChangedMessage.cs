/*
 * Carries a list of entity ids; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.Database
{
    public sealed class EntityIdsChangedMessage
    {
        public List<int> Ids { get; set; }
    }
}
