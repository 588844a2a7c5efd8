/*
 * Loads the remotable components listed in an XML settings file, sets up .NET Remoting channels
 * from the assembly's own .config file, and publishes each component at its configured URI. It
 * runs either as a console program or as a plugin under an IServiceHost. Calls must run in order:
 * Init reads the settings and fills _components, keyed by URI; Start configures remoting and then
 * publishes; Stop disconnects and uninitializes the components. Each component receives _configdir
 * in its Init. Errors are always traced, and they are also sent to hsParent when a parent host
 * exists.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using SelraNix.ML.SVC;
using SelraNix.Exceptions;
using System.Configuration;

namespace SelraNix.ML.Remoting
{
	/// <summary>
	/// Summary description for Host.
	/// </summary>
	class Host : MarshalByRefObject, IServicePlugin, IDisposable
	{
		/// <summary>
		/// Trace category used by every Trace line in this class.
		/// </summary>
		private const string strCat="Remoting Plugin";
		private const string _pluginName="Remoting";

		[System.MTAThread]
		static void Main(string[] args) 
		{ 
			// Runs standalone with no parent host, so the settings directory comes from
			// AppSettings or the base directory and failures are only traced.
			Host host = new Host();
			host.Init(null);
			host.Start();

			Console.WriteLine("The host application is currently running. Press Enter to exit.");
			Console.ReadLine();

			host.Stop();
		}

		/// <summary>
		/// Null when running standalone; every LogException call checks it first.
		/// </summary>
		IServiceHost hsParent=null;
		RemotingSettings SettingsDS=null;
		string _application;
		/// <summary>
		/// Maps each component URI to its live instance. It is null until LoadComponents runs, and
		/// PublishComponents and UnloadComponents both return early in that case.
		/// </summary>
		Hashtable _components=null;
		string _configdir="";

		public Host()
		{
		}

		/// <summary>
		/// A null lease means the remoting lifetime service never expires this object.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// make the object live "forever"
			return null;
		}

		/// <summary>
		/// Returns false when the settings file cannot be read or holds no Remoting row. Otherwise
		/// it returns the result of LoadComponents.
		/// </summary>
		public bool Init(IServiceHost host)
		{
			System.Diagnostics.Trace.WriteLine("Init",strCat);
			hsParent=host;

			// get settings dir
			if(host!=null)
				_configdir=host.GetConfigDir();
			else
			{
				// The settings path is built by plain concatenation, so this directory must end
				// with a separator: "conf\" gives "conf\RSettings.xml", but "conf" gives
				// "confRSettings.xml".
				string dir=ConfigurationSettings.AppSettings["SettingsDir"];
				if(dir!=null)
					_configdir=dir;
				else
					_configdir=AppDomain.CurrentDomain.BaseDirectory;
			}

			// read settings
			string settingspath=_configdir+"RSettings.xml";
			System.Diagnostics.Trace.WriteLine("Init. Loading settings from: "+settingspath,strCat);
			SettingsDS=new RemotingSettings();
			try
			{
				// IgnoreSchema reads the data into the existing RemotingSettings tables without
				// taking a schema from the file.
				SettingsDS.ReadXml(settingspath,XmlReadMode.IgnoreSchema);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error-Init. Cannot read settings: "+ex.Message,strCat);
				if(hsParent!=null)
					hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_SETTINGS_LOADING,ex));
				return false;
			}

			try
			{
				// Only the first Remoting row is used. If the table is empty, indexing row 0
				// throws, and Init fails here.
				_application=SettingsDS.Remoting[0].ApplicationName;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error-Init. Cannot read settings: "+ex.Message,strCat);
				if(hsParent!=null)
					hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_SETTINGS_LOADING,ex));
				return false;
			}

			return LoadComponents();
		}

		/// <summary>
		/// Makes up to 5 configuration attempts, 2 seconds apart. It returns false after the fifth
		/// failure. Components are published only after an attempt succeeds.
		/// </summary>
		public bool Start()
		{
			System.Diagnostics.Trace.WriteLine("Start",strCat);

			// configure remoting settings
			int retrys=5;
			
			for(int i=0;i<retrys;i++)
			{
				// Snapshot taken before the attempt, so the catch block can tell which channels
				// this attempt added.
				IChannel[] channelsBefore=ChannelServices.RegisteredChannels;
				try
				{
					System.Diagnostics.Trace.WriteLine("Attempting to start remoting. Retry #"+i,strCat);

					//get our config file
					string config=Assembly.GetExecutingAssembly().Location+".config";
					RemotingConfiguration.Configure(config);

					// output channels registered
					string urls="";
					foreach (IChannel channel in ChannelServices.RegisteredChannels) 
					{
						if(channel is System.Runtime.Remoting.Channels.Http.HttpChannel)
						{
							System.Runtime.Remoting.Channels.Http.HttpChannel httpChannel = (System.Runtime.Remoting.Channels.Http.HttpChannel) channel;
							// GetUrlsForUri("") yields the channel's base URLs; they are collected
							// only to log where the host is listening.
							foreach(string uri in httpChannel.GetUrlsForUri(""))
								urls+=uri+"; ";
						}
						if(channel is System.Runtime.Remoting.Channels.Tcp.TcpChannel)
						{
							System.Runtime.Remoting.Channels.Tcp.TcpChannel tcpChannel = (System.Runtime.Remoting.Channels.Tcp.TcpChannel) channel;
							foreach(string uri in tcpChannel.GetUrlsForUri(""))
								urls+=uri+"; ";
						}
					} 

					RemotingConfiguration.ApplicationName=_application;
					System.Diagnostics.Trace.WriteLine("Binded to URLs: "+urls,strCat);
				}
				catch(Exception e)
				{
					System.Diagnostics.Trace.WriteLine("Warning: Remoting error: "+e.Message,strCat);
					// Channels this attempt registered are unregistered, so that the next attempt
					// can register them again.
					foreach (IChannel channel in ChannelServices.RegisteredChannels)
						if(Array.IndexOf(channelsBefore,channel)<0)
							ChannelServices.UnregisterChannel(channel);
					// With retrys at 5, i equal to 4 marks the fifth and last attempt.
					if(i==retrys-1)
					{
						System.Diagnostics.Trace.WriteLine("Error: Remoting: Give up trying. Exiting",strCat);
						if(hsParent!=null)
							hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_NET_START,e));
						return false;
					}
					else
					{
						Thread.Sleep(TimeSpan.FromSeconds(2));
						continue;
					}
				}
				// Leaves the retry loop after the first attempt that completes without an
				// exception.
				break;
			}

			// publish components
			PublishComponents();
			return true;
		}


		public void Stop()
		{
			System.Diagnostics.Trace.WriteLine("OnStop",strCat);

			// unload components
			UnloadComponents();

			// recycle memory
			System.Diagnostics.Trace.WriteLine("Recycling memory...",strCat);
			// Collecting and then waiting for finalizers makes the finalizers of released
			// components run before Stop returns.
			GC.Collect();
			GC.WaitForPendingFinalizers();

			System.Diagnostics.Trace.WriteLine("Stoped",strCat);

		}

		public string GetPluginName()
		{
			return _pluginName;
		}

		/// <summary>
		/// Holds nothing to release; component cleanup happens in Stop.
		/// </summary>
		public void Dispose() {}

		/// <summary>
		/// Handles each enabled component row in turn. A row that fails is logged and skipped, and
		/// the method then returns true whatever happened to the rows.
		/// </summary>
		protected bool LoadComponents()
		{
			System.Diagnostics.Trace.WriteLine("LoadComponents()",strCat);

			_components=new Hashtable();

			string productpath=ConfigurationSettings.AppSettings["ProductPath"];

			foreach(RemotingSettings.ComponentRow component in SettingsDS.Component)
			{
				if(component.Enabled==false)
					continue; // skip

				//Path is like: ML.Services.SSimilarity.dll\SelraNix.ML.Services.SSimilarity.SSimilarity
				string name=component.IsGCNameNull()?component.Path:component.GCName;

				// load assembly
				Assembly asm;
				// Only IOException, which includes file-not-found and file-load errors, is caught
				// as a skip. Other exceptions from loading are not caught here and leave
				// LoadComponents.
				try
				{
					if(component.IsGCNameNull())
					{
						string dll_path=component.Path;
						// A file found under ProductPath is preferred. Otherwise Path is used as
						// given, relative to the current directory unless it is absolute.
						if (File.Exists(productpath + '\\' + component.Path))
							dll_path=productpath+'\\'+component.Path;
						// load from local file
						asm=Assembly.LoadFrom(dll_path);
					}
					else
					{
						// load from GAC
						asm=Assembly.Load(component.GCName);
					}
				}
				catch(IOException e)
				{
					System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Assembly not found: "+name+"\r\n"+e.Message,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_ASSEMBLY_NOT_FOUND,e));
					continue; // skip
				}
				System.Diagnostics.Trace.WriteLine("LoadComponents. Assembly loaded: "+name,strCat);

				// create type
				Type type=asm.GetType(component.RemotableObject);
				if(type==null)
				{
					System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type not found: "+component.RemotableObject+", assembly: "+name,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_TYPE_NOT_FOUND));
					continue; // skip
				}
				// Both checks are needed because the instance is called through IRemotingComponent
				// and stored and marshalled as a MarshalByRefObject.
				if(!typeof(IRemotingComponent).IsAssignableFrom(type))
				{
					System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type not supported: "+component.RemotableObject+", assembly: "+name,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_COMPONENT_NOT_SUPPORTED));
					continue; // skip
				}
				if(!typeof(MarshalByRefObject).IsAssignableFrom(type))
				{
					System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type is not MarshalByRefObject: "+component.RemotableObject+", assembly: "+name,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_COMPONENT_NOT_SUPPORTED));
					continue; // skip
				}

				// create object
				System.Diagnostics.Trace.WriteLine("LoadComponents. Create object: "+name+", "+component.RemotableObject,strCat);
				try
				{
					// A component whose Init returns false is not stored. A later row with the
					// same URI replaces the earlier entry in the table.
					IRemotingComponent component_object=Activator.CreateInstance(type) as IRemotingComponent;

					// initialize component
					System.Diagnostics.Trace.WriteLine("LoadComponents. Initialize component",strCat);
					// Each component reads its own settings from the same directory as the host.
					if(!component_object.Init(_configdir))
					{
						System.Diagnostics.Trace.WriteLine("Warning: LoadComponents. Cannot initialize: "+name+", "+component.RemotableObject,strCat);
						if(hsParent!=null)
							hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_CANNOT_INIT_COMPONENT));
						continue;
					}
					
					// add to hash
					_components[component.URI]=(MarshalByRefObject)component_object;

					System.Diagnostics.Trace.WriteLine("LoadComponents. Component initialized OK",strCat);
				}
				catch(Exception e)
				{
					System.Diagnostics.Trace.WriteLine("Error: LoadComponents. Unhandled error: "+e.Message,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_UNHANDLED_ERROR,e));
				}
			}

			// Per-component failures never change this result.
			return true;	
		}

		protected void PublishComponents()
		{
			System.Diagnostics.Trace.WriteLine("PublishComponents",strCat);
			if(_components==null)
				return;

			foreach(string uri in _components.Keys)
			{
				try
				{
					System.Diagnostics.Trace.WriteLine("PublishComponents. Publish:"+uri,strCat);
					// Marshal registers the existing instance at this URI. A failure for one URI
					// is logged, and the remaining URIs are still published.
					ObjRef published=RemotingServices.Marshal(
						_components[uri] as MarshalByRefObject,
						uri); 
					System.Diagnostics.Trace.WriteLine("PublishComponents. Published:"+published.URI,strCat);
				}
				catch(Exception e)
				{
					System.Diagnostics.Trace.WriteLine("Error: PublishComponents. Publishing error: "+e.Message,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_CANNOT_PUBLISH_COMPONENT,e));
				}
			}
		}

		protected void UnloadComponents()
		{
			System.Diagnostics.Trace.WriteLine("UnloadComponents",strCat);

			if(_components==null)
				return;

			foreach(string uri in _components.Keys)
			{
				try
				{
					System.Diagnostics.Trace.WriteLine("UnloadComponents. Unload:"+uri,strCat);
					// UnInit runs for every loaded component. One component throwing does not stop
					// the rest. A published component stops taking calls first.
					RemotingServices.Disconnect(_components[uri] as MarshalByRefObject);
					// The stored value is cast back to IRemotingComponent; when the cast yields
					// null, UnInit is not called.
					IRemotingComponent component_object=_components[uri] as IRemotingComponent;
					if(component_object!=null)
						component_object.UnInit();
				}
				catch(Exception e)
				{
					System.Diagnostics.Trace.WriteLine("Error: UnloadComponents. Unhandled error: "+e.Message,strCat);
					if(hsParent!=null)
						hsParent.LogException(GetPluginName(),new RemotingPluginException(RemotingErrors.RMT_UNHANDLED_ERROR,e));
				}
			}
		}
	}
}
