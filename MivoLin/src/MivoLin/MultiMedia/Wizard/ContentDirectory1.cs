/*
 * Wraps a UPnP ContentDirectory:1 service reached through ManagedUPnP in a typed client. Static
 * factories turn a device search, a network discovery or an existing Services list into wrappers,
 * and they keep only services whose type identifier equals ServiceType. The constructor rejects
 * any other service. Action methods pack their arguments into an object array for InvokeAction and
 * unbox the returned array by position. Read-only properties fetch state variables by their
 * constant names through QueryStateVariable. Three change events keep lock-free delegate lists
 * that the protected On methods invoke, but this class defines those methods and never calls them
 * itself.
 */
using ManagedUPnP;
using System;
using System.Collections;
using System.Threading;

namespace MivoLin.MultiMedia.Wizard
{
    public class ContentDirectory1 : Service
    {
        /// <summary>
        /// State variable names are passed to QueryStateVariable exactly as written, so a change in
        /// spelling or case changes which variable is asked for.
        /// </summary>
        protected const string csStateVar_ContainerUpdateIDs = "ContainerUpdateIDs";
        protected const string csStateVar_AARGTYPEIndex = "A_ARG_TYPE_Index";
        protected const string csStateVar_AARGTYPEUpdateID = "A_ARG_TYPE_UpdateID";
        protected const string csStateVar_SystemUpdateID = "SystemUpdateID";
        protected const string csStateVar_SearchCapabilities = "SearchCapabilities";
        protected const string csStateVar_AARGTYPEResult = "A_ARG_TYPE_Result";
        protected const string csStateVar_AARGTYPECount = "A_ARG_TYPE_Count";
        protected const string csStateVar_AARGTYPEObjectID = "A_ARG_TYPE_ObjectID";
        protected const string csStateVar_AARGTYPEFilter = "A_ARG_TYPE_Filter";
        protected const string csStateVar_AARGTYPESortCriteria = "A_ARG_TYPE_SortCriteria";
        protected const string csStateVar_AARGTYPEBrowseFlag = "A_ARG_TYPE_BrowseFlag";
        protected const string csStateVar_TransferIDs = "TransferIDs";
        protected const string csStateVar_SortCapabilities = "SortCapabilities";
        /// <summary>
        /// These are the only two flag strings that ParseAARGTYPEBrowseFlag recognises and that
        /// ToStringAARGTYPEBrowseFlag produces.
        /// </summary>
        protected const string csAllowedVal_AARGTYPEBrowseFlag_BrowseMetadata = "BrowseMetadata";
        protected const string csAllowedVal_AARGTYPEBrowseFlag_BrowseDirectChildren = "BrowseDirectChildren";
        /// <summary>
        /// Action names are passed to InvokeAction exactly as written, and each one's argument
        /// order must match the array built for it.
        /// </summary>
        protected const string csAction_Browse = "Browse";
        protected const string csAction_GetSearchCapabilities = "GetSearchCapabilities";
        protected const string csAction_GetSortCapabilities = "GetSortCapabilities";
        protected const string csAction_GetSystemUpdateID = "GetSystemUpdateID";
        /// <summary>
        /// The factories and CompatibleWith compare a service's type identifier against this string
        /// with exact equality.
        /// </summary>
        public const string ServiceType = "urn:schemas-upnp-org:service:ContentDirectory:1";
        /// <summary>
        /// These backing delegates are written only by the compare-and-swap loops in the event
        /// accessors and are read by the On methods.
        /// </summary>
        private StateVariableChangedEventHandler<string> containerUpdateIDsChanged;
        private StateVariableChangedEventHandler<uint> systemUpdateIDChanged;
        private StateVariableChangedEventHandler<string> transferIDsChanged;

        public event StateVariableChangedEventHandler<string> ContainerUpdateIDsChanged
        {
            add
            {
                // Adds a handler without a lock. A new combined delegate is built from a snapshot,
                // and CompareExchange installs it only if the field still holds that snapshot.
                StateVariableChangedEventHandler<string> onContainerUpdateIdsChanged = this.containerUpdateIDsChanged;
                StateVariableChangedEventHandler<string> comparand;
                do
                {
                    comparand = onContainerUpdateIdsChanged;
                    StateVariableChangedEventHandler<string> stateChangedEventHandler = (StateVariableChangedEventHandler<string>)Delegate.Combine(comparand, value);
                    onContainerUpdateIdsChanged = Interlocked.CompareExchange<StateVariableChangedEventHandler<string>>(ref this.containerUpdateIDsChanged, stateChangedEventHandler, comparand);
                }
                while (onContainerUpdateIdsChanged != comparand);
            }
            // Works the same way as add, but uses Delegate.Remove. Removing the last handler
            // leaves the field null, and removing a handler that is not present leaves the list
            // unchanged.
            remove
            {
                StateVariableChangedEventHandler<string> onContainerUpdateIdsChanged = this.containerUpdateIDsChanged;
                StateVariableChangedEventHandler<string> comparand;
                do
                {
                    comparand = onContainerUpdateIdsChanged;
                    StateVariableChangedEventHandler<string> stateChangedEventHandler = (StateVariableChangedEventHandler<string>)Delegate.Remove(comparand, value);
                    onContainerUpdateIdsChanged = Interlocked.CompareExchange<StateVariableChangedEventHandler<string>>(ref this.containerUpdateIDsChanged, stateChangedEventHandler, comparand);
                }
                while (onContainerUpdateIdsChanged != comparand);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap pattern as ContainerUpdateIDsChanged, but for the uint
        /// system update ID handlers.
        /// </summary>
        public event StateVariableChangedEventHandler<uint> SystemUpdateIDChanged
        {
            add
            {
                StateVariableChangedEventHandler<uint> onSystemUpdateIdChanged = this.systemUpdateIDChanged;
                StateVariableChangedEventHandler<uint> comparand;
                do
                {
                    comparand = onSystemUpdateIdChanged;
                    StateVariableChangedEventHandler<uint> stateChangedEventHandler = (StateVariableChangedEventHandler<uint>)Delegate.Combine(comparand, value);
                    onSystemUpdateIdChanged = Interlocked.CompareExchange<StateVariableChangedEventHandler<uint>>(ref this.systemUpdateIDChanged, stateChangedEventHandler, comparand);
                }
                while (onSystemUpdateIdChanged != comparand);
            }
            remove
            {
                StateVariableChangedEventHandler<uint> onSystemUpdateIdChanged = this.systemUpdateIDChanged;
                StateVariableChangedEventHandler<uint> comparand;
                do
                {
                    comparand = onSystemUpdateIdChanged;
                    StateVariableChangedEventHandler<uint> stateChangedEventHandler = (StateVariableChangedEventHandler<uint>)Delegate.Remove(comparand, value);
                    onSystemUpdateIdChanged = Interlocked.CompareExchange<StateVariableChangedEventHandler<uint>>(ref this.systemUpdateIDChanged, stateChangedEventHandler, comparand);
                }
                while (onSystemUpdateIdChanged != comparand);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap pattern for the TransferIDs handlers.
        /// </summary>
        public event StateVariableChangedEventHandler<string> TransferIDsChanged
        {
            add
            {
                StateVariableChangedEventHandler<string> onTransferIDsChanged = this.transferIDsChanged;
                StateVariableChangedEventHandler<string> comparand;
                do
                {
                    comparand = onTransferIDsChanged;
                    StateVariableChangedEventHandler<string> stateChangedEventHandler = (StateVariableChangedEventHandler<string>)Delegate.Combine(comparand, value);
                    onTransferIDsChanged = Interlocked.CompareExchange<StateVariableChangedEventHandler<string>>(ref this.transferIDsChanged, stateChangedEventHandler, comparand);
                }
                while (onTransferIDsChanged != comparand);
            }
            remove
            {
                StateVariableChangedEventHandler<string> onTransferIDsChanged = this.transferIDsChanged;
                StateVariableChangedEventHandler<string> comparand;
                do
                {
                    comparand = onTransferIDsChanged;
                    StateVariableChangedEventHandler<string> stateChangedEventHandler = (StateVariableChangedEventHandler<string>)Delegate.Remove(comparand, value);
                    onTransferIDsChanged = Interlocked.CompareExchange<StateVariableChangedEventHandler<string>>(ref this.transferIDsChanged, stateChangedEventHandler, comparand);
                }
                while (onTransferIDsChanged != comparand);
            }
        }

        /// <summary>
        /// Calls the virtual CanAccess, so a derived override also decides which services are
        /// accepted. Any refusal surfaces as NotSupportedException.
        /// </summary>
        public ContentDirectory1(Service service) : base(service)
        {
            if (!this.CanAccess(service))
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Checks the type identifier only. The base CanAccess check is not applied here.
        /// </summary>
        public static bool CompatibleWith(Service service)
        {
            return service.ServiceTypeIdentifier == ServiceType;
        }

        /// <summary>
        /// Builds an array of wrappers, skipping null entries and services of any other type, and
        /// returns an empty array when nothing matches. A compatible service that fails the base
        /// CanAccess check makes the constructor throw, and that exception leaves this method.
        /// </summary>
        public static ContentDirectory1[] FromServices(Services services)
        {
            ArrayList arrayList = new ArrayList();
            foreach (Service service in services)
            {
                if (service != null && ContentDirectory1.CompatibleWith(service))
                {
                    arrayList.Add(new ContentDirectory1(service));
                }
            }
            // ArrayList.ToArray with the element type yields an object array that can be cast to
            // ContentDirectory1[].
            return (ContentDirectory1[])arrayList.ToArray(typeof(ContentDirectory1));
        }

        /// <summary>
        /// Both this method and DiscoverAndCreate already filter by ServiceType, and FromServices
        /// then checks every result again.
        /// </summary>
        public static ContentDirectory1[] SearchAndCreate(Device baseDevice, bool includingChildDevices)
        {
            return ContentDirectory1.FromServices(new Services(baseDevice, ServiceType, includingChildDevices));
        }

        public static ContentDirectory1[] DiscoverAndCreate()
        {
            return ContentDirectory1.FromServices(Discovery.FindServices(ServiceType));
        }

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it passes this instance as the
        /// sender.
        /// </summary>
        protected virtual void OnContainerUpdateIDsChanged(StateVariableChangedEventArgs<string> e)
        {
            if (this.containerUpdateIDsChanged == null)
                return;
            this.containerUpdateIDsChanged(this, e);
        }

        protected virtual void OnSystemUpdateIDChanged(StateVariableChangedEventArgs<uint> e)
        {
            if (this.systemUpdateIDChanged == null)
                return;
            this.systemUpdateIDChanged(this, e);
        }

        protected virtual void OnTransferIDsChanged(StateVariableChangedEventArgs<string> e)
        {
            if (this.transferIDsChanged == null)
                return;
            this.transferIDsChanged(this, e);
        }

        /// <summary>
        /// Matching uses string equality, which is case-sensitive, so "browsemetadata" or null both
        /// give _Unknown.
        /// </summary>
        protected ContentDirectory1.AARGTYPEBrowseFlagEnum ParseAARGTYPEBrowseFlag(string value)
        {
            if (value != null)
            {
                if (value == csAllowedVal_AARGTYPEBrowseFlag_BrowseMetadata)
                    return ContentDirectory1.AARGTYPEBrowseFlagEnum.BrowseMetadata;
                if (value == csAllowedVal_AARGTYPEBrowseFlag_BrowseDirectChildren)
                    return ContentDirectory1.AARGTYPEBrowseFlagEnum.BrowseDirectChildren;
            }
            // Any unrecognised value, including null, falls through to this line.
            return ContentDirectory1.AARGTYPEBrowseFlagEnum._Unknown;
        }

        /// <summary>
        /// Converts a flag back into the exact string that InvokeAction sends.
        /// </summary>
        protected string ToStringAARGTYPEBrowseFlag(ContentDirectory1.AARGTYPEBrowseFlagEnum value)
        {
            switch (value)
            {
                case ContentDirectory1.AARGTYPEBrowseFlagEnum.BrowseMetadata:
                    return csAllowedVal_AARGTYPEBrowseFlag_BrowseMetadata;
                case ContentDirectory1.AARGTYPEBrowseFlagEnum.BrowseDirectChildren:
                    return csAllowedVal_AARGTYPEBrowseFlag_BrowseDirectChildren;
                // _Unknown and any out-of-range enum value become an empty string, which Browse
                // then sends unchanged.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Calls the Browse action synchronously. The input order is object ID, flag string,
        /// filter, starting index, requested count and sort criteria.
        /// </summary>
        public void Browse(string objectID, ContentDirectory1.AARGTYPEBrowseFlagEnum browseFlag, string filter, uint startingIndex, uint requestedCount, string sortCriteria, out string result, out uint numberReturned, out uint totalMatches, out uint updateID)
        {
            object[] objArray = this.InvokeAction(csAction_Browse, new object[6]
            {
        objectID,
        this.ToStringAARGTYPEBrowseFlag(browseFlag),
        filter,
        startingIndex,
        requestedCount,
        sortCriteria
            });
            // The outputs are read by position as result, numberReturned, totalMatches and
            // updateID. Each uint cast is an unboxing, so a returned value of any other boxed type
            // throws InvalidCastException.
            result = (string)objArray[0];
            numberReturned = (uint)objArray[1];
            totalMatches = (uint)objArray[2];
            updateID = (uint)objArray[3];
        }

        /// <summary>
        /// These three getters send an empty argument array and return only the first output value.
        /// </summary>
        public string GetSearchCapabilities()
        {
            return (string)this.InvokeAction(csAction_GetSearchCapabilities, new object[0])[0];
        }

        public string GetSortCapabilities()
        {
            return (string)this.InvokeAction(csAction_GetSortCapabilities, new object[0])[0];
        }

        public uint GetSystemUpdateID()
        {
            return (uint)this.InvokeAction(csAction_GetSystemUpdateID, new object[0])[0];
        }

        /// <summary>
        /// Requires both the base check and a matching type identifier, and the constructor relies
        /// on this to accept or reject a service.
        /// </summary>
        public override bool CanAccess(Service service)
        {
            if (base.CanAccess(service))
                return ContentDirectory1.CompatibleWith(service);
            return false;
        }

        /// <summary>
        /// Each property below performs a fresh QueryStateVariable call on every read and keeps no
        /// cached value.
        /// </summary>
        public string ContainerUpdateIDs
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_ContainerUpdateIDs);
            }
        }

        public uint AARGTYPEIndex
        {
            get
            {
                return base.QueryStateVariable<uint>(csStateVar_AARGTYPEIndex);
            }
        }

        public uint AARGTYPEUpdateID
        {
            get
            {
                return base.QueryStateVariable<uint>(csStateVar_AARGTYPEUpdateID);
            }
        }

        public uint SystemUpdateID
        {
            get
            {
                return base.QueryStateVariable<uint>(csStateVar_SystemUpdateID);
            }
        }

        public string SearchCapabilities
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_SearchCapabilities);
            }
        }

        public string AARGTYPEResult
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_AARGTYPEResult);
            }
        }

        public uint AARGTYPECount
        {
            get
            {
                return base.QueryStateVariable<uint>(csStateVar_AARGTYPECount);
            }
        }

        public string AARGTYPEObjectID
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_AARGTYPEObjectID);
            }
        }

        public string AARGTYPEFilter
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_AARGTYPEFilter);
            }
        }

        public string AARGTYPESortCriteria
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_AARGTYPESortCriteria);
            }
        }

        public string AARGTYPEBrowseFlagString
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_AARGTYPEBrowseFlag);
            }
        }

        /// <summary>
        /// Gives the enum form of AARGTYPEBrowseFlagString.
        /// </summary>
        public ContentDirectory1.AARGTYPEBrowseFlagEnum AARGTYPEBrowseFlag
        {
            get
            {
                // Any exception from the query or the parse is swallowed here, so callers cannot
                // tell a failed query from an unrecognised value.
                try
                {
                    return this.ParseAARGTYPEBrowseFlag(this.AARGTYPEBrowseFlagString);
                }
                catch
                {
                }
                return ContentDirectory1.AARGTYPEBrowseFlagEnum._Unknown;
            }
        }

        public string TransferIDs
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_TransferIDs);
            }
        }

        public string SortCapabilities
        {
            get
            {
                return base.QueryStateVariable<string>(csStateVar_SortCapabilities);
            }
        }

        /// <summary>
        /// BrowseMetadata is 0, so it is also the default value of this enum. _Unknown stands for
        /// any value that the parser does not recognise.
        /// </summary>
        public enum AARGTYPEBrowseFlagEnum
        {
            BrowseMetadata,
            BrowseDirectChildren,
            _Unknown,
        }
    }
}
