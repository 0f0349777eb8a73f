// Stand-in for the ManagedUPnP library (UPnP discovery of devices and services, actions and state
// variables), used by the DLNA channel scan. Signatures only so far: discovery, actions and state
// variables are still to be written (S11).
using System;
using System.Collections;

namespace ManagedUPnP
{
	public class Device
	{
	}

	public class Service
	{
		protected Service(Service service)
		{
			ServiceTypeIdentifier = service.ServiceTypeIdentifier;
		}

		public string ServiceTypeIdentifier { get; private set; }

		public virtual bool CanAccess(Service service)
		{
			throw new NotImplementedException("S11 UPnP service access");
		}

		public object[] InvokeAction(string actionName, params object[] inArgs)
		{
			throw new NotImplementedException("S11 UPnP action");
		}

		public T QueryStateVariable<T>(string stateVarName)
		{
			throw new NotImplementedException("S11 UPnP state variable");
		}
	}

	public class Services : IEnumerable
	{
		public Services(Device device, string serviceType, bool includingChildDevices)
		{
			throw new NotImplementedException("S11 UPnP services of a device");
		}

		public IEnumerator GetEnumerator()
		{
			throw new NotImplementedException("S11 UPnP services of a device");
		}
	}

	public static class Discovery
	{
		public static Services FindServices(string serviceType)
		{
			throw new NotImplementedException("S11 UPnP discovery");
		}
	}

	public class StateVariableChangedEventArgs<T> : EventArgs
	{
	}

	public delegate void StateVariableChangedEventHandler<T>(Service sender, StateVariableChangedEventArgs<T> a);

	public class AutoEventedDiscoveryServices<T>
	{
		public class CanCreateServiceForEventArgs : EventArgs
		{
			public bool CanCreate { get; set; }
		}

		public class CreateServiceForEventArgs : EventArgs
		{
			public Service Service { get; private set; }
			public T CreatedAutoService { get; set; }
		}

		public class StatusNotifyActionEventArgs : EventArgs
		{
		}

		public delegate void CanCreateServiceForEventHandler(object sender, CanCreateServiceForEventArgs a);
		public delegate void CreateServiceForEventHandler(object sender, CreateServiceForEventArgs a);
		public delegate void StatusNotifyActionEventHandler(object sender, StatusNotifyActionEventArgs a);

		public event CanCreateServiceForEventHandler CanCreateServiceFor;
		public event CreateServiceForEventHandler CreateServiceFor;
		public event StatusNotifyActionEventHandler StatusNotifyAction;

		public AutoEventedDiscoveryServices(string searchURI)
		{
		}

		public bool ResolveNetworkInterfaces { get; set; }

		public void ReStartAsync()
		{
			throw new NotImplementedException("S11 UPnP discovery");
		}
	}
}
