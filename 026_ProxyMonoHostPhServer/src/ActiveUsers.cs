/*
 * Keeps the process-wide list of connected viewers and the services each one uses, updates it from
 * wire events and disconnect calls, and raises events after each change. Every list access happens
 * under usersLock, and events are raised after the lock is released, so handlers run without it. A
 * viewer is matched by ProcessId plus case-insensitive authenticated name, display name and
 * address. A record is dropped once its ActiveServices is None. Records returns clones, but event
 * arguments carry the stored record.
 */
using System;
using System.Collections.Generic;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Transport.PrxNetClient;
using System.Linq;

namespace Proxy.Mono.Host.PhServer
{
    public class ActiveUserEventArgs : EventArgs
    {
        public ActiveUserEventArgs(ActiveUserRecord record)
        {
            Record = record;
        }
        /// <summary>
        /// ActiveUsers passes the stored record itself, so its fields can still change after the
        /// event is raised.
        /// </summary>
        public ActiveUserRecord Record { get; private set; }
    }

    public class ActiveUsers
    {
        static ActiveUsers activeUsersInstance;

        List<ActiveUserRecord> activeUsersRecords = new List<ActiveUserRecord>();
        object usersLock = new Object();
        /// <summary>
        /// The next SequenceNumber to hand out; it is only incremented under usersLock when a
        /// record is added.
        /// </summary>
        int sequenceNumber;
        InstanceLogger instanceLogger;

        private ActiveUsers()
        {
        }

        /// <summary>
        /// Created once under instanceLock; every caller gets the same instance.
        /// </summary>
        public static ActiveUsers Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (activeUsersInstance == null)
                    {
                        activeUsersInstance = new ActiveUsers();
                    }
                    return activeUsersInstance;
                }
            }
        }

        public event EventHandler<ActiveUserEventArgs> ActiveUserAdded;
        public event EventHandler<ActiveUserEventArgs> ActiveUserRemoved;
        public event EventHandler<ActiveUserEventArgs> ActiveUserChanged;
        public event EventHandler<EventArgs> RecordsChanged;

        public List<ActiveUserRecord> Records
        {
            get
            {
                List<ActiveUserRecord> tmp = null;
                lock (usersLock)
                {
                    // Each record is cloned while the lock is held, so the returned list and its
                    // records stay valid after the lock is released.
                    tmp = activeUsersRecords.Select(item =>(ActiveUserRecord) item.Clone()).ToList();
                }
                return tmp;
            }
        }

        /// <summary>
        /// Adds the viewer's service to a matching record, or creates a new record for it. Example:
        /// the same viewer entering as ViewOnly and then as Clipboard gives one record with both
        /// flags, and raises Added and then Changed. A type that maps to None creates or keeps a
        /// record without adding any service.
        /// </summary>
        public void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, Common.Host.HostApplicationType ApplicationType)
        {
            var service = ConvertApplicationTypeToService(ApplicationType);
            ActiveUserRecord record = null;
            bool added = false;

            lock (usersLock)
            {
                record = activeUsersRecords.Find((ActiveUserRecord v) =>
                    {
                        return v.ProcessId == Viewer.ProcessId &&
                               0 == String.Compare(v.AuthenticatedName, Viewer.AuthenticatedName, true) &&
                               0 == String.Compare(v.DisplayName, Viewer.DisplayName, true) &&
                               0 == String.Compare(v.Address, Viewer.Address, true);
                    });
                if (record != null)
                {
                    record.AddService(service);
                }
                else
                {
                    // sequenceNumber++ gives this record the current value and then advances the
                    // counter.
                    record = new ActiveUserRecord(sequenceNumber++, Viewer, Gateway, service);
                    activeUsersRecords.Add(record);
                    added = true;
                }
            }
            // The notification is raised after the lock has been released.
            if (added)
            {
                NotifyActiveUserAdded(record);
            }
            else
            {
                NotifyActiveUserChanged(record);
            }
        }

        /// <summary>
        /// Only ViewOnly, Clipboard and Terminal map to a service; every other type maps to None.
        /// RemoteControl is never produced here and is only added by FyiMedControlId.
        /// </summary>
        ActiveUserRecord.Services ConvertApplicationTypeToService(Common.Host.HostApplicationType applicationType)
        {
            switch (applicationType)
            {
                case Common.Host.HostApplicationType.ViewOnly:
                    return ActiveUserRecord.Services.ViewOnly;

                case Common.Host.HostApplicationType.Clipboard:
                    return ActiveUserRecord.Services.Clipboard;

                case Common.Host.HostApplicationType.Terminal:
                    return ActiveUserRecord.Services.Terminal;

                default:
                    return ActiveUserRecord.Services.None;
            }
        }

        /// <summary>
        /// Removes one use of the viewer's service and drops the record when no service is left. An
        /// unknown viewer returns at once and raises no event.
        /// </summary>
        public void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, Common.Host.HostApplicationType ApplicationType)
        {
            ActiveUserRecord.Services service = ConvertApplicationTypeToService(ApplicationType);
            ActiveUserRecord record = null;
            bool removed = false;
            lock (usersLock)
            {
                record = activeUsersRecords.Find((ActiveUserRecord v) =>
                {
                    return v.ProcessId == Viewer.ProcessId &&
                           0 == String.Compare(v.AuthenticatedName, Viewer.AuthenticatedName, true) &&
                           0 == String.Compare(v.DisplayName, Viewer.DisplayName, true) &&
                           0 == String.Compare(v.Address, Viewer.Address, true);
                });
                if (record == null)
                    return;
                record.RemoveService(service);
                if (record.ActiveServices == ActiveUserRecord.Services.None)
                {
                    activeUsersRecords.Remove(record);
                    removed = true;
                }
            }
            if (removed)
            {
                NotifyActiveUserRemoved(record);
            }
            else
            {
                NotifyActiveUserChanged(record);
            }
        }

        /// <summary>
        /// Treats the control id as naming the single app that holds remote control. Every record
        /// whose app id matches the id in the same form (guid or 64-bit) gains a RemoteControl use,
        /// and every other record loses one. An empty id (Guid.Empty or 0) matches nothing, so
        /// RemoteControl is removed from all records.
        /// </summary>
        public void FyiMedControlId(WireProtocolFyiControlIdEventArgs e)
        {
            bool nullControlId = e.IsGuid ? e.ControlIdGuid == Guid.Empty : e.ControlId == 0;
            ActiveUserRecord record = null;
            bool removed = false;
            lock (usersLock)
            {
                foreach (ActiveUserRecord r in activeUsersRecords)
                {
                    if (!nullControlId &&
                         r.AppIdIsGuid == e.IsGuid &&
                        (r.AppIdIsGuid  && r.AppId_Guid == e.ControlIdGuid  ||
                        !r.AppIdIsGuid  && r.AppId_I64  == e.ControlId))
                    {
                        r.AddService(ActiveUserRecord.Services.RemoteControl);
                        record = r;
                    }
                    else
                    {
                        r.RemoveService(ActiveUserRecord.Services.RemoteControl);
                    }
                }
                // Records left with no services are removed. If any were removed, only
                // RecordsChanged is raised; otherwise ActiveUserChanged is raised with the last
                // matching record, which is null when none matched.
                int countBefore = activeUsersRecords.Count;
                activeUsersRecords.RemoveAll((ActiveUserRecord r) => { return r.ActiveServices == ActiveUserRecord.Services.None; });
                removed = countBefore != activeUsersRecords.Count;
            }
            if (removed)
            {
                NotifyRecordsChanged();
                return;
            }
            NotifyActiveUserChanged(record);
        }

        #region RpcdMethod_ClientApplicationDisconnected
        /// <summary>
        /// Handles a client disconnect, and a ViewOnly disconnect also removes RemoteControl. With
        /// a ProcessId, only the one matching record loses the service. With Guid.Empty, records
        /// are matched by authenticated name and address, and if both arguments are null or empty,
        /// every record loses the service.
        /// </summary>
        public void ClientApplicationDisconnected(Common.Host.HostApplicationType ApplicationType, string AuthenticatedName, string Address, Guid ProcessId, string DisplayName)
        {
            ActiveUserRecord.Services service = ConvertApplicationTypeToService(ApplicationType);
            if (ApplicationType == Common.Host.HostApplicationType.ViewOnly)
            {
                service = ActiveUserRecord.Services.ViewOnly | ActiveUserRecord.Services.RemoteControl;
            }

            lock (usersLock)
            {
                if (ProcessId != Guid.Empty)
                {
                    ActiveUserRecord r = activeUsersRecords.Find((ActiveUserRecord v) =>
                    {
                        return v.ProcessId == ProcessId
                          && 0 == String.Compare(v.AuthenticatedName, AuthenticatedName, true)
                          && 0 == String.Compare(v.DisplayName, DisplayName, true)
                          && 0 == String.Compare(v.Address, Address, true);
                    });

                    if (r != null)
                    {
                        r.RemoveService(service);
                    }
                }
                else
                {
                    List<ActiveUserRecord> recordsToUpdate = null;

                    // Both name and address must match, even when only one of them was supplied.
                    if (!String.IsNullOrEmpty(AuthenticatedName) || !String.IsNullOrEmpty(Address))
                    {
                        recordsToUpdate = activeUsersRecords.FindAll((v) =>
                        {
                            return 0 == String.Compare(v.AuthenticatedName, AuthenticatedName, true)
                                && 0 == String.Compare(v.Address, Address, true);
                        });
                    }
                    else
                    {
                        recordsToUpdate = activeUsersRecords;
                    }

                    foreach (var ru in recordsToUpdate)
                    {
                        ru.RemoveService(service);
                    }
                }

                // Records with no services left are dropped in every branch.
                activeUsersRecords.RemoveAll((ActiveUserRecord dr) =>
                {
                    return dr.ActiveServices == ActiveUserRecord.Services.None;
                });
            }
            // RecordsChanged is raised on every call, whether or not any record changed.
            NotifyRecordsChanged();
        }
        #endregion

        void NotifyActiveUserAdded(ActiveUserRecord record)
        {
            if (ActiveUserAdded != null)
            {
                ActiveUserAdded(this, new ActiveUserEventArgs(record));
            }
        }

        void NotifyActiveUserRemoved(ActiveUserRecord record)
        {
            if (ActiveUserRemoved != null)
            {
                ActiveUserRemoved(this, new ActiveUserEventArgs(record));
            }
        }

        void NotifyActiveUserChanged(ActiveUserRecord record)
        {
            if (ActiveUserChanged != null)
            {
                ActiveUserChanged(this, new ActiveUserEventArgs(record));
            }
        }

        void NotifyRecordsChanged()
        {
            if (RecordsChanged != null)
            {
                // Raised with null event args.
                RecordsChanged(this, null);
            }
        }

        /// <summary>
        /// Created on first use.
        /// </summary>
        InstanceLogger Log
        {
            get
            {
                if (instanceLogger == null)
                {
                    instanceLogger = new InstanceLogger(Debug.Log, this);
                }

                return instanceLogger;
            }
        }
        /// <summary>
        /// Guards creation of the singleton in Instance.
        /// </summary>
        static Object instanceLock = new object();
    }
}
