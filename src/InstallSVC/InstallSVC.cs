using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallSVC
{
	/// <summary>
	/// Registers or unregisters the service executable beside this tool.
	/// </summary>
	class InstallSVC
	{
		[STAThread]
		static void Main(string[] args)
		{

			System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
			// Registration needs administrator rights; without them the installers are never run
			// and only a message is printed.
			if(wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
			{
				//Build an empty state table that will be passed to the Install() method 
				//of the TransactedInstaller. 
				Hashtable savedState = new Hashtable(); 

				//Build the path of the service executable in our base directory. 
				string appPath = AppDomain.CurrentDomain.BaseDirectory 
					+ "\\EventLogCopSvc.exe"; 

				//Instantiate an installer. This TransactedInstaller derived 
				//class is built into the .NET framework. 
				TransactedInstaller transactedInstaller = new TransactedInstaller(); 

				//Add our installer to the transactedInstaller 
				transactedInstaller.Installers.Add(new System.Configuration.Install.AssemblyInstaller(appPath, new string[0])); 

				//Build a context, and attach it to the transactedInstaller 
				//No string parameters are passed to it. 
				transactedInstaller.Context = new InstallContext(); 

				// A failed install or uninstall is caught and reported here, so the tool never
				// exits with an unhandled exception.
				try 
				{ 
					// Only an exact, case-sensitive "/u" as the first argument uninstalls; any
					// other argument, or none, installs.
					if (args.Length > 0 && args[0] == "/u") 
					{ 
						//The transactedInstaller doesn't need anything but the 
						//context. 
						transactedInstaller.Uninstall(null); 
						Console.WriteLine("\n\n\nUn-registration completed succesfully"); 
					} 
					else 
					{ 
						//Install our service. 
						transactedInstaller.Install(savedState); 
						Console.WriteLine("\n\n\nRegistration completed succesfully"); 
					} 
				} 
				catch(Exception e) 
				{ 
					Console.WriteLine("\n\n\nAn error occured during service registration: " + e.Message); 
				} 
			}
			else
			{
				Console.WriteLine("You must be a member of Administrators user group to perfom this step!"); 
			}

			Console.WriteLine("\nPress any key to continue"); 
			// Console.Read returns only after Enter on a standard console, so the window stays
			// open until then, whatever the outcome above.
			Console.Read(); 
		}
	}
}
