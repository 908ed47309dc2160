// Stand-in for WMI's System.Management (DESIGN.md item 3): Mono throws NotImplementedException
// for it. Only the members the suite calls; Win32_Process and the hardware classes come from
// /proc, Win32_Service from the service store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace System.Management
{
	public class PropertyData
	{
		private readonly ManagementBaseObject m_owner;
		private readonly string m_stName;

		internal PropertyData(ManagementBaseObject owner, string stName)
		{
			m_owner = owner;
			m_stName = stName;
		}

		public string Name { get { return m_stName; } }
		public object Value
		{
			get { return m_owner[m_stName]; }
			set { m_owner[m_stName] = value; }
		}
	}

	public class PropertyDataCollection
	{
		private readonly ManagementBaseObject m_owner;

		internal PropertyDataCollection(ManagementBaseObject owner) { m_owner = owner; }

		public PropertyData this[string stName]
		{
			get
			{
				if (!m_owner.m_values.ContainsKey(stName))
					throw new ManagementException("Not found");
				return new PropertyData(m_owner, stName);
			}
		}
	}

	public class ManagementException : SystemException
	{
		public ManagementException(string stMessage) : base(stMessage) { }
	}

	public class ManagementBaseObject : IDisposable
	{
		internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public PropertyDataCollection Properties { get { return new PropertyDataCollection(this); } }

		public object this[string stName]
		{
			get
			{
				object value;
				if (!m_values.TryGetValue(stName, out value))
					throw new ManagementException("Not found");
				return value;
			}
			set { m_values[stName] = value; }
		}

		/// <summary>
		/// Dispose does nothing in this stub, whereas the real class releases its underlying WMI
		/// object.
		/// </summary>
		public void Dispose() { }
	}

	public class InvokeMethodOptions
	{
	}

	public class ManagementObject : ManagementBaseObject
	{
		internal string m_stClass;

		/// <summary>
		/// Only ChangeStartMode gets a parameter, StartMode; any other name gives an empty object,
		/// whereas the real class builds the parameters from the method's WMI definition.
		/// </summary>
		public ManagementBaseObject GetMethodParameters(string stMethod)
		{
			ManagementBaseObject inParams = new ManagementBaseObject();
			if (stMethod == "ChangeStartMode")
				inParams["StartMode"] = null;
			return inParams;
		}

		/// <summary>
		/// Only Delete and ChangeStartMode on Win32_Service are carried out; any other class or
		/// method throws, whereas the real class invokes any WMI method.
		/// </summary>
		public object InvokeMethod(string stMethod, object[] args)
		{
			if (m_stClass != "Win32_Service")
				throw new ManagementException("Invalid method");
			string stName = (string)this["Name"];
			switch (stMethod)
			{
				case "Delete":
					return (UInt32)(ServiceStore.Delete(stName) ? 0 : 5);
				case "ChangeStartMode":
					string stMode = (string)args[0];
					if (stMode == "Automatic")
						stMode = "Auto";
					if (stMode != "Auto" && stMode != "Manual" && stMode != "Disabled")
						return (UInt32)21;
					if (!ServiceStore.Set(stName, "StartMode", stMode))
						return (UInt32)5;
					this["StartMode"] = stMode;
					return (UInt32)0;
			}
			throw new ManagementException("Invalid method");
		}

		public ManagementBaseObject InvokeMethod(string stMethod, ManagementBaseObject inParams, InvokeMethodOptions options)
		{
			object[] args = inParams == null ? null : new object[] { inParams["StartMode"] };
			ManagementBaseObject outParams = new ManagementBaseObject();
			outParams["ReturnValue"] = InvokeMethod(stMethod, args);
			return outParams;
		}
	}

	public class ManagementObjectCollection : ICollection, IDisposable
	{
		private readonly List<ManagementObject> m_list;

		internal ManagementObjectCollection(List<ManagementObject> list) { m_list = list; }

		public int Count { get { return m_list.Count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }
		public void CopyTo(Array array, int index) { ((ICollection)m_list).CopyTo(array, index); }
		public void Dispose() { }

		public ManagementObjectEnumerator GetEnumerator() { return new ManagementObjectEnumerator(m_list); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public class ManagementObjectEnumerator : IEnumerator, IDisposable
		{
			private readonly List<ManagementObject> m_list;
			private int m_iIndex = -1;

			internal ManagementObjectEnumerator(List<ManagementObject> list) { m_list = list; }

			public ManagementBaseObject Current { get { return m_list[m_iIndex]; } }
			object IEnumerator.Current { get { return Current; } }
			public bool MoveNext() { return ++m_iIndex < m_list.Count; }
			public void Reset() { m_iIndex = -1; }
			public void Dispose() { }
		}
	}

	public class ManagementClass : ManagementObject
	{
		/// <summary>
		/// The whole path is taken as the class name, so a namespace-qualified path such as
		/// root\cimv2:Win32_Process makes GetInstances throw Invalid class; the real constructor
		/// accepts such a path.
		/// </summary>
		public ManagementClass(string stPath) { m_stClass = stPath; }

		public ManagementObjectCollection GetInstances()
		{
			List<ManagementObject> list = new List<ManagementObject>();
			switch (m_stClass)
			{
				case "Win32_Process":
					foreach (string stDir in Directory.GetDirectories("/proc"))
					{
						uint uiPID;
						if (!uint.TryParse(Path.GetFileName(stDir), out uiPID))
							continue;
						string stExe = Proc.ExecutablePath(uiPID);
						string stName = stExe != null ? Path.GetFileName(stExe) : Proc.Comm(uiPID);
						if (stName == null)
							continue;
						// Only Name, ExecutablePath and ProcessId are set, so reading any other
						// Win32_Process property throws here, unlike WMI.
						ManagementObject mo = New();
						mo["Name"] = stName;
						mo["ExecutablePath"] = stExe;
						mo["ProcessId"] = uiPID;
						list.Add(mo);
					}
					break;
				case "Win32_Service":
					foreach (string stName in ServiceStore.Names())
					{
						Dictionary<string, string> values = ServiceStore.Read(stName);
						if (values == null)
							continue;
						ManagementObject mo = New();
						string stValue;
						mo["Name"] = stName;
						mo["Caption"] = values.TryGetValue("DisplayName", out stValue) ? stValue : stName;
						mo["Description"] = values.TryGetValue("Description", out stValue) ? stValue : null;
						mo["PathName"] = values.TryGetValue("PathName", out stValue) ? stValue : null;
						mo["State"] = values.TryGetValue("State", out stValue) ? stValue : "Stopped";
						mo["StartMode"] = values.TryGetValue("StartMode", out stValue) ? stValue : "Manual";
						uint uiPID;
						mo["ProcessId"] = values.TryGetValue("ProcessId", out stValue) && uint.TryParse(stValue, out uiPID) ? uiPID : 0u;
						list.Add(mo);
					}
					break;
				case "Win32_PhysicalMemory":
					// Gives a single object holding the total from /proc/meminfo, whereas WMI
					// gives one object per memory module.
					ManagementObject mem = New();
					mem["Capacity"] = Proc.MemInfo("MemTotal") * 1024UL;
					list.Add(mem);
					break;
				case "Win32_Processor":
					foreach (string stLine in File.ReadAllLines("/proc/cpuinfo"))
						if (stLine.StartsWith("model name"))
						{
							ManagementObject cpu = New();
							cpu["Name"] = stLine.Substring(stLine.IndexOf(':') + 1).Trim();
							list.Add(cpu);
						}
					break;
				default:
					throw new ManagementException("Invalid class");
			}
			return new ManagementObjectCollection(list);
		}

		private ManagementObject New()
		{
			ManagementObject mo = new ManagementObject();
			mo.m_stClass = m_stClass;
			return mo;
		}
	}

	internal static class Proc
	{
		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		private static extern int readlink(string stPath, byte[] buf, int iSize);

		// The executable's path, or null where /proc does not let it be read (another user's
		// process, a kernel thread).
		public static string ExecutablePath(uint uiPID)
		{
			try
			{
				byte[] buf = new byte[4096];
				int iLen = readlink("/proc/" + uiPID + "/exe", buf, buf.Length);
				if (iLen <= 0)
					return null;
				string stPath = System.Text.Encoding.UTF8.GetString(buf, 0, iLen);
				return stPath.EndsWith(" (deleted)") ? stPath.Substring(0, stPath.Length - 10) : stPath;
			}
			catch
			{
				return null;
			}
		}

		public static string Comm(uint uiPID)
		{
			try { return File.ReadAllText("/proc/" + uiPID + "/comm").Trim(); }
			catch { return null; }
		}

		public static ulong MemInfo(string stKey)
		{
			foreach (string stLine in File.ReadAllLines("/proc/meminfo"))
				if (stLine.StartsWith(stKey + ":"))
					return ulong.Parse(stLine.Substring(stKey.Length + 1).Trim().Split(' ')[0]);
			return 0;
		}
	}
}
