using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;

namespace MSecUIMode
{
	public class IIS
	{
		public IIS()
		{
		}

		

		/// <summary>
		/// Deletes a virtual directory
		/// </summary>
		/// <returns>true if successful, false if error</returns>
		internal static bool DeleteVirtualDirectory(int websitenum,string virtualdir,out Exception exc)
		{
			//Create an instance of the DirectoryEntry class
			exc = null;
			try
			{
				DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC/" + websitenum.ToString() + "/Root/" + virtualdir);
				// Reading Name makes the entry bind, so a missing path throws here, before any
				// delete is tried.
				string name = root.Name;

				root.DeleteTree();						

				return true;
			}	
			catch(Exception)
			{
				// If DeleteTree fails for any reason, the entry is removed from its parent's
				// children instead.
				try
				{
					DirectoryEntry root2 = new DirectoryEntry("IIS://localhost/W3SVC/" + websitenum.ToString() + "/Root/" + virtualdir);
					string name = root2.Name;
					
					root2.Parent.Children.Remove(root2);
					
					return true;
				}
				
				catch(Exception re2)
				{
					// Only the fallback's exception reaches the caller; the first failure is
					// discarded.
					exc = re2;
					return false;
				}
			}
		}
				
				
		/// <summary>
		/// Creates a virtual directory
		/// </summary>
		/// <param name="virtualdir">Virtual dir name</param>
		/// <param name="physicalpath">Physical path to virtual dir</param>
		/// <returns>true if successful, false if error</returns>
		internal static bool CreateVirtualDirectory(int websitenum,string virtualdir,string physicalpath,out Exception exc)
		{
			//Create an instance of the DirectoryEntry class
			exc=null;
			try
			{			
				// The new directory is added as a child of the site's Root node.
				DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC/" + websitenum + "/Root");
				
				//Create the virtual directory entry under the root
				DirectoryEntry vdir1 = root.Children.Add(virtualdir, "IIsWebVirtualDir");
				vdir1.Properties["Path"][0] = physicalpath;
				vdir1.Properties["AccessScript"][0] = true;
				vdir1.Properties["AppFriendlyName"][0] = virtualdir;
				// AppRoot uses the metabase path form, for example "/LM/W3SVC/1/Root/mail" for
				// site 1 and "mail".
				vdir1.Properties["AppRoot"][0] = "/LM/W3SVC/" + websitenum + "/Root/" + virtualdir;
				vdir1.Properties["AuthFlags"][0] = 4;
				
		
				//Commit changes

				vdir1.CommitChanges();			

				// The properties set above reach the metabase only through the CommitChanges call
				// before this line.
				return true;
			}
			
			catch(Exception re)
			{
				exc=re;
				return false;
			}
		}	
		
		/// <summary>
		/// Returns the site's ServerComment; a missing site or value throws to the caller.
		/// </summary>
		internal static string GetWebsiteName(int websitenum)
		{
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC/" + websitenum.ToString());
			return root.Properties["ServerComment"].Value.ToString();
		}

		/// <summary>
		/// Reports a name clash under the site root, ignoring the directory that is being edited:
		/// with virtualdir "mail", oldvirtualdir "mail" and oldsite 1, site 1 gives false, while
		/// site 2 gives true if it has "mail". Names are compared case-sensitively.
		/// </summary>
		internal static bool VirtualDirExists(int websitenum,string virtualdir,string oldvirtualdir,int oldsite)
		{
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC/" + websitenum + "/Root");
			
			foreach (DirectoryEntry dir in root.Children)
			{
				if (dir.Name==virtualdir)
				{					
					if (virtualdir != oldvirtualdir || oldsite != websitenum)
					{	
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns an enumeration of all websites and their bindings
		/// </summary>
		/// <returns>An ArrayList of string arrays holding site number, description and URL</returns>
		internal static System.Collections.ArrayList EnumWebSites()
		{
			// The list is returned even after an exception, holding whatever rows were added
			// before it.
			ArrayList displayarr = new ArrayList();
			try
			{
				DirectoryEntry root=new DirectoryEntry("IIS://localhost/W3SVC");
				Trace.WriteLine("Connected to W3SVC.","SwitchBoard");
				foreach (DirectoryEntry e in root.Children)			
				{				
					// Only IIsWebServer children are sites; other children of W3SVC are skipped.
					if (e.SchemaClassName=="IIsWebServer")
					{
						Trace.WriteLine("IisWebServer " + e.Name,"SwitchBoard");
						Trace.WriteLine(e.Name +	" bindings = " +e.Properties["ServerBindings"].Count.ToString(),"SwitchBoard");
						foreach (string binding in e.Properties["ServerBindings"])
						{
							string[] content = new string[3];
							
							content[0] = e.Name;

							Trace.WriteLine(e.Properties["ServerBindings"].Value.ToString(),"SwitchBoard");
							// A binding has the form "IP:port:host", so ":80:intranet" splits into
							// "", "80" and "intranet".
							string[] bindings = binding.Split(':');
							Trace.WriteLine("Bindings length =" + bindings.Length,"SwitchBoard");
							Trace.WriteLine("Port = " + bindings[1],"SwitchBoard");

							// Bindings with an empty port add no row.
							if (bindings[1]!="")
							{
								
								
								content[1] = e.Properties["ServerComment"].Value.ToString();
								
								if (bindings[2] != "")
								{
									content[2] = "http://" + bindings[2] + ":" + bindings[1];
								}
								else
								{							
									if (bindings[0] == "")
										content[2] = "http://" + Environment.MachineName + ":" + bindings[1];
									else
										content[2] = "http://" + bindings[0] + ":" + bindings[1];
								}
							
								Trace.WriteLine("Found website "+content[2],"SwitchBoard");

								displayarr.Add(content);
							}
						}
					}
				}
			}
			catch(Exception re)
			{
				// Errors are only logged, so callers cannot tell an empty result from a failure.
				Trace.WriteLine(re.Message,"SwitchBoard");
			}
			
			return displayarr;
		}
	}
}
