// Stand-in for System.ServiceProcess.ServiceController, which Mono does not implement: the
// Windows service manager over a file of service states, named by the environment variable
// SERVICES_FILE or else the app setting ServicesFile:
//   <Services><Service Name="msecmlhost" Status="Running"><DependentService>...</DependentService></Service></Services>
// A service that is not in the file throws InvalidOperationException, as the service manager does.
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4
	}

	public class TimeoutException : SystemException
	{
		public TimeoutException(string message) : base(message)
		{
		}
	}

	public class ServiceController
	{
		public ServiceController()
		{
		}

		public ServiceController(string name)
		{
			ServiceName = name;
		}

		public string ServiceName { get; set; }

		private static string FileName
		{
			get { return Environment.GetEnvironmentVariable("SERVICES_FILE") ?? ConfigurationManager.AppSettings["ServicesFile"]; }
		}

		private XmlElement Service(XmlDocument doc)
		{
			doc.Load(FileName);
			foreach(XmlElement s in doc.SelectNodes("Services/Service"))
				if(string.Compare(s.GetAttribute("Name"), ServiceName, true) == 0)
					return s;
			throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
		}

		public ServiceControllerStatus Status
		{
			get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Service(new XmlDocument()).GetAttribute("Status")); }
		}

		public ServiceController[] DependentServices
		{
			get
			{
				List<ServiceController> dependents = new List<ServiceController>();
				foreach(XmlElement d in Service(new XmlDocument()).SelectNodes("DependentService"))
					dependents.Add(new ServiceController(d.InnerText));
				return dependents.ToArray();
			}
		}

		private void SetStatus(ServiceControllerStatus from, ServiceControllerStatus to, string refusal)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement s = Service(doc);
			if(s.GetAttribute("Status") != from.ToString())
				throw new InvalidOperationException(refusal);
			s.SetAttribute("Status", to.ToString());
			doc.Save(FileName);
		}

		/// <summary>
		/// Stops the running services that depend on this one, then this one.
		/// </summary>
		public void Stop()
		{
			foreach(ServiceController dependent in DependentServices)
				if(dependent.Status == ServiceControllerStatus.Running)
					dependent.Stop();
			SetStatus(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, "Cannot stop " + ServiceName + " service on computer '.'.");
		}

		public void Start()
		{
			SetStatus(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, "Cannot start service " + ServiceName + " on computer '.'.");
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime end = DateTime.Now + timeout;
			while(Status != desiredStatus)
			{
				if(DateTime.Now >= end)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}
	}
}
