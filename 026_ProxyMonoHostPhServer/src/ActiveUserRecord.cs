/*
 * Describes one remote viewer, built from a joint-entered wire record, together with the services
 * it currently uses. Each single service flag keeps a reference count, so a service added twice
 * stays active until it is removed twice. ActiveServices holds the flags whose count has not yet
 * dropped to zero. Clone gives an independent copy, so readers can keep records outside the
 * owner's lock. Equality matches by process id plus case-insensitive names and address.
 */
using System;
using System.Collections.Generic;
using Proxy.Mono.Transport.PrxNetClient;

namespace Proxy.Mono.Host.PhServer
{
    public class ActiveUserRecord : ICloneable
    {
        [Flags]
        public enum Services
        {
            None = 0,
            ViewOnly = 0x01,
            RemoteControl = 0x02,
            Clipboard = 0x04,
            Terminal = 0x08
        }
        /// <summary>
        /// Maps each single service flag to the number of times it was added minus the number of
        /// times it was removed; it never holds None or a combined flag.
        /// </summary>
        Dictionary<Services, int> serviceCounts = new Dictionary<Services, int>();

        public ActiveUserRecord(int SequenceNumber, WireProtocolViewerEnteredJointArgs Record, string Gateway, Services ActiveServices)
        {
            this.SequenceNumber = SequenceNumber;
            this.Gateway = Gateway;

            this.AppIdIsGuid = Record.AppIdIsGuid;
            this.AppId_I64 = Record.AppId_I64;
            this.AppId_Guid = Record.AppId_Guid;

            this.TypeFlags = Record.TypeFlags;
            this.WksId = Record.WksId;
            this.ProcessId = Record.ProcessId;
            this.DisplayName = Record.DisplayName;
            this.AuthenticatedName = Record.AuthenticatedName;
            this.Protocol = Record.Protocol;
            this.Address = Record.Address;

            this.ActiveServices = ActiveServices;
            // A combined ActiveServices value is split into its single flags, and each one is
            // counted once.
            IncrementServiceCounts(ActiveServices);
        }

        public ActiveUserRecord(ActiveUserRecord otherRecord)
        {
            this.SequenceNumber   = otherRecord.SequenceNumber;
            this.Gateway          = otherRecord.Gateway;
            this.AppIdIsGuid      = otherRecord.AppIdIsGuid;
            this.AppId_I64        = otherRecord.AppId_I64;
            this.AppId_Guid       = otherRecord.AppId_Guid;
            this.TypeFlags        = otherRecord.TypeFlags;
            this.WksId            = otherRecord.WksId;
            this.ProcessId        = otherRecord.ProcessId;
            this.DisplayName      = otherRecord.DisplayName;
            this.AuthenticatedName = otherRecord.AuthenticatedName;
            this.Protocol         = otherRecord.Protocol;
            this.Address          = otherRecord.Address;
            this.ActiveServices   = otherRecord.ActiveServices;

            // Uses a new dictionary, so counts changed on a clone do not affect the original.
            this.serviceCounts = new Dictionary<Services, int>(otherRecord.serviceCounts);
        }

        public Object Clone()
        {
            return new ActiveUserRecord(this);
        }

        /// <summary>
        /// Sets the flag at once and raises its count even if it was already set; adding Clipboard
        /// twice gives a count of 2.
        /// </summary>
        public void AddService(Services svc)
        {
            IncrementServiceCounts(svc);
            ActiveServices |= svc;
        }

        /// <summary>
        /// Lowers the counts first, then clears each named flag only if its count has reached zero.
        /// Example: with a Clipboard count of 2, one RemoveService(Clipboard) leaves the count at 1
        /// and the flag set; a second call brings it to 0 and clears the flag.
        /// </summary>
        public void RemoveService(Services svc)
        {
            DecrementServiceCounts(svc);
            foreach (Services service in Enum.GetValues(typeof(Services)))
            {
                if (service != Services.None)
                {
                    if ((svc & service) != 0)
                    {
                        if (GetServiceCount(service) <= 0)
                        {
                            ActiveServices &= ~service;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a single flag; a flag never counted, or a combined value, gives 0.
        /// </summary>
        public int GetServiceCount(Services svc)
        {
            int count;
            if (!serviceCounts.TryGetValue(svc, out count))
                return 0;
            return count;
        }

        void IncrementServiceCounts(Services svc)
        {
            foreach (Services service in Enum.GetValues(typeof(Services)))
            {
                if (service != Services.None)
                {
                    if ((svc & service) != 0)
                    {
                        int count;
                        serviceCounts.TryGetValue(service, out count);
                        serviceCounts[service] = count + 1;
                    }
                }
            }
        }

        void DecrementServiceCounts(Services svc)
        {
            foreach (Services service in Enum.GetValues(typeof(Services)))
            {
                if (service != Services.None)
                {
                    if ((svc & service) != 0)
                    {
                        int count;
                        if (serviceCounts.TryGetValue(service, out count))
                        {
                            // A count never goes below zero, and removing a flag that was never
                            // counted leaves the dictionary unchanged.
                            if (count > 0)
                                serviceCounts[service] = count - 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses ProcessId alone, which fits Equals because equal records always share a ProcessId.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return ProcessId.GetHashCode();
        }

        /// <summary>
        /// Compares against another record or a raw wire record using the same rule ActiveUsers
        /// uses to find a viewer: same ProcessId, and names and address equal ignoring case. Any
        /// other type falls back to reference equality.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is ActiveUserRecord)
            {
                ActiveUserRecord r = obj as ActiveUserRecord;
                return r.ProcessId == this.ProcessId && 0 == String.Compare(r.AuthenticatedName, this.AuthenticatedName, true) && 0 == String.Compare(r.DisplayName, this.DisplayName, true) && 0 == String.Compare(r.Address, this.Address, true);
            }
            else if (obj is WireProtocolViewerEnteredJointArgs)
            {
                WireProtocolViewerEnteredJointArgs r = obj as WireProtocolViewerEnteredJointArgs;
                return r.ProcessId == this.ProcessId && 0 == String.Compare(r.AuthenticatedName, this.AuthenticatedName, true) && 0 == String.Compare(r.DisplayName, this.DisplayName, true) && 0 == String.Compare(r.Address, this.Address, true);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// The creation order assigned by ActiveUsers; clones keep it unchanged.
        /// </summary>
        public int SequenceNumber { get; private set; }
        public string Gateway { get; private set; }

        public bool AppIdIsGuid     { get; private set; }
        public long AppId_I64       { get; private set; }
        public Guid AppId_Guid      { get; private set; }

        public int TypeFlags { get; private set; }
        public Guid WksId { get; private set; }
        public Guid ProcessId { get; private set; }
        public string DisplayName { get; private set; }
        public string AuthenticatedName { get; private set; }
        public string Protocol { get; private set; }
        public string Address { get; private set; }

        public Services ActiveServices { get; private set; }
    }
}
