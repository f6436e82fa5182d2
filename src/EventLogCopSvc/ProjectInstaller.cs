/*
 * Describes the EventLogCop Windows service for installation: a process installer that runs it
 * under the LocalSystem account and a service installer that gives it its name.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SELRIVAN.EventLogCop
{
	/// <summary>
	/// Registers the EventLogCop service; InstallSVC runs it through an AssemblyInstaller.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private ServiceProcessInstaller _processInstaller;
		private ServiceInstaller _serviceInstaller;

		public ProjectInstaller()
		{
			_processInstaller = new ServiceProcessInstaller();
			_processInstaller.Account = ServiceAccount.LocalSystem;
			_serviceInstaller = new ServiceInstaller();
			_serviceInstaller.ServiceName = "EventLogCop";
			// Both installers go into Installers, so one install or uninstall runs them together.
			Installers.AddRange(new Installer[] { _processInstaller, _serviceInstaller });
		}
	}
}
