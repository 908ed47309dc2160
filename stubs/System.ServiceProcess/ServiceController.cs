// Stand-in for System.ServiceProcess.ServiceController (DESIGN.md item 3): Mono throws
// NotImplementedException for it. It reads and changes the service store.
using System;
using StandIn;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class ServiceController : IDisposable
	{
		private readonly string m_stName;

		public ServiceController(string stName) { m_stName = stName; }

		public string ServiceName { get { return m_stName; } }

		public ServiceControllerStatus Status
		{
			get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Get("State") ?? "Stopped", true); }
		}

		// Drivers take no pause; Win32 services here do.
		public bool CanPauseAndContinue
		{
			get { return (Get("ServiceType") ?? "Own Process").IndexOf("Driver", StringComparison.OrdinalIgnoreCase) < 0; }
		}

		public void Start()
		{
			if (Get("StartMode") == "Disabled")
				throw new InvalidOperationException("Cannot start service " + m_stName + ": it is disabled.");
			Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);
		}

		public void Stop() { Change(null, ServiceControllerStatus.Stopped); }
		public void Pause() { Change(ServiceControllerStatus.Running, ServiceControllerStatus.Paused); }
		public void Continue() { Change(ServiceControllerStatus.Paused, ServiceControllerStatus.Running); }
		public void Refresh() { }
		public void Dispose() { }

		private string Get(string stKey)
		{
			if (ServiceStore.Read(m_stName) == null)
				throw new InvalidOperationException("Service " + m_stName + " was not found.");
			return ServiceStore.Get(m_stName, stKey);
		}

		private void Change(ServiceControllerStatus? from, ServiceControllerStatus to)
		{
			ServiceControllerStatus now = Status;
			if (from.HasValue ? now != from.Value : now == to)
				throw new InvalidOperationException("Cannot change service " + m_stName + " from " + now + " to " + to + ".");
			ServiceStore.Set(m_stName, "State", to.ToString());
		}
	}
}
