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

		// As Windows reports it: only a service whose process runs (running or paused) accepts
		// pause and continue; drivers never.
		public bool CanPauseAndContinue
		{
			get { return Status != ServiceControllerStatus.Stopped && (Get("ServiceType") ?? "Own Process").IndexOf("Driver", StringComparison.OrdinalIgnoreCase) < 0; }
		}

		public void Start()
		{
			if (Get("StartMode") == "Disabled")
				throw new InvalidOperationException("Cannot start service " + m_stName + ": it is disabled.");
			if (Status == ServiceControllerStatus.Stopped && !ServiceStore.Run(m_stName))
				throw new InvalidOperationException("Cannot start service " + m_stName + ": its program did not start.");
			// Running is set at once; in .NET, Start returns once the request is sent, and Status
			// can still read StartPending.
			Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);
		}

		public void Stop()
		{
			Change(null, ServiceControllerStatus.Stopped);
			// A paused process takes the end signal once it goes on.
			ServiceStore.Signal(m_stName, ServiceStore.SIGTERM);
			ServiceStore.Signal(m_stName, ServiceStore.SIGCONT);
			ServiceStore.Set(m_stName, "ProcessId", "0");
		}

		public void Pause()
		{
			Change(ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
			ServiceStore.Signal(m_stName, ServiceStore.SIGSTOP);
		}

		public void Continue()
		{
			Change(ServiceControllerStatus.Paused, ServiceControllerStatus.Running);
			ServiceStore.Signal(m_stName, ServiceStore.SIGCONT);
		}

		/// <summary>
		/// Status re-reads the store on each access here, while .NET caches it until Refresh, so
		/// this empty Refresh loses nothing.
		/// </summary>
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
