using System;
using System.Web;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Configuration;

namespace LANDETRO.Common.Web.FECore
{
	/// <summary>
	/// The URL rewriter module.
	/// </summary>
	public class RewriterModule : IHttpModule
	{
		// Constants
		private const string _cat = "Rewriter Module";

		// Constructor
		public RewriterModule()
		{			
			// Do nothing
		}

		// This subroutine links the ProcessRequest internal function
		// To allow it to be called by Events that fire in the pipeline
		public virtual void Init(HttpApplication app)
		{
			// Authentication is checked first, so in IIS mode an anonymous request ends before the
			// rewrite below runs.
			app.AuthenticateRequest += new EventHandler(app_AuthenticateRequest);
			app.AuthorizeRequest += new EventHandler(Rewriter_AuthorizeRequest);
		}

		public virtual void Dispose()
		{
			// Do nothing
		}


		/// <summary>
		///  This function takes the current HTTP context, passes relevant requests
		///  to the frontend core with the intent of having the request modified
		///  to a new URL to the service takes effect within the pipeline.
		/// </summary>
		protected virtual void Rewriter_AuthorizeRequest(object sender, EventArgs e)
		{   
			// Get current http application
			HttpApplication app = (HttpApplication)sender;
			Trace.WriteLine("Processing request: " + app.Request.RawUrl, _cat);

#region Verify permissions
			// Verify permissions
			String originalfile = app.Server.MapPath(app.Request.FilePath);
			String path = "";

			// verify if directory exists
			// this will accept subdirectories as org tabs or masters or plugin detail's
			if(!File.Exists(originalfile)) {
				Trace.WriteLine("Indirection requested", _cat);
				if(ConfigurationSettings.AppSettings["VerifyDirectories"] == "true")
				{
					path = Path.GetDirectoryName(originalfile);
					Trace.WriteLine("Verifying directory existence: " + path, _cat);
					if(!Directory.Exists(path)) {
						Trace.WriteLine("Error: Indirection failed, cannot locate directory (404)", _cat);
						app.Response.StatusCode = 404;
						app.Response.Clear();
						app.Response.End();
						return;
					}
				}
			}
			if(ConfigurationSettings.AppSettings["NTFSPermissions"] == "true")
			{
				Trace.WriteLine("Verifying NTFS permissions", _cat);

				WindowsPrincipal pri = app.Context.User as WindowsPrincipal;
				if(pri == null) {
					Trace.WriteLine("Warning: Credentials were not supplied (401)", _cat);
					app.Response.StatusCode = 401;
					app.Response.Clear();
					app.Response.Write("Access denied");
					app.Response.End();
					return;
				}

				// The permission checks run as the request's Windows user, and Undo in the finally
				// block always brings back the process identity.
				WindowsImpersonationContext impersonateContext = ((WindowsIdentity) pri.Identity).Impersonate();
				try
				{
					// path is set only when the file was missing and directories were verified, so
					// a directory listing stands in for reading the file. A missing file with
					// directories not verified has nothing on disk to check.
					if(path != "")
					{
						Trace.WriteLine("Requesting directory permissions: " + path, _cat);
						Directory.GetFiles(path);
					}
					else if(File.Exists(originalfile))
					{
						Trace.WriteLine("Requesting file permissions: " + originalfile, _cat);
						File.Open(originalfile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite ).Close();
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Error: Permissions failed: " + ex.Message, _cat);
					Trace.WriteLine("Error: Access denied (401)", _cat);
					app.Response.StatusCode = 401;
					app.Response.Clear();
					app.Response.Write("Access denied");
					app.Response.End();
					return;
				}
				finally
				{
					impersonateContext.Undo(); 
				}
			}
#endregion

#region Check non-mapped paths
			// check for non-mapped files in web app
			if(ConfigurationSettings.AppSettings["NonMappedPaths"] != null)
			{
				// App Relative Path
				String relative = app.Request.FilePath.Remove(0, app.Request.ApplicationPath.TrimEnd('/').Length + 1).ToLower();

				String npaths = ConfigurationSettings.AppSettings["NonMappedPaths"].ToLower();
				foreach(String nmpath in npaths.Split(';'))
				{
					if(relative.StartsWith(nmpath))
					{
						Trace.WriteLine("Non-mapped path found. Do not rewrite", _cat);
						return;
					}
				}
			}
#endregion

#region Rewriter
			// Handle request.
			FEHost fapp = new FEHost(app.Request);

			// Parse host and path with the tree
			if(!fapp.ParseRequest())
			{
				Trace.WriteLine("Error: Request cannot be parsed (404)", _cat);
				app.Response.StatusCode = 404;
				app.Response.Clear();
				app.Response.End();
				return;
			}

			Trace.WriteLine("New request: " + fapp.GetNewPath(), _cat);

			// Rewrite URL
			app.Context.RewritePath(fapp.GetNewPath());

			// Store host in context for reference
			app.Context.Items.Add("FEHost", fapp);
			Trace.WriteLine("FEHost stored in context", _cat);
#endregion
		}

		void app_AuthenticateRequest(object sender, EventArgs e)
		{
			if (ConfigurationSettings.AppSettings["uiMode"] == "IIS") {
				
				// gets the application object
				HttpApplication app = (HttpApplication)sender;
				// gets the identity
				WindowsIdentity id = app.User.Identity as WindowsIdentity;
				// checks to see if its null or anonymous
				if (id == null || id.IsAnonymous) {
					// this will get called when the user is not authenticated
					app.Response.StatusCode = 401;
					app.Response.Clear();
					// The page is written straight into the response, so the 401 reply carries a
					// readable body.
					app.Response.WriteFile(app.Server.MapPath("~/unauthorized.htm"));
					app.Response.Flush();
					app.Response.End();
				}
			}
		}
	}
}
