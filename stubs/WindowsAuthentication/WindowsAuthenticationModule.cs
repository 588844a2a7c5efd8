// Stand-in for IIS's Windows authentication, which sets the Windows user of each request before
// the application's modules see it. There is no Windows logon here: every request is anonymous.
using System;
using System.Security.Principal;
using System.Web;

namespace IIS.WindowsAuthentication
{
	public class WindowsAuthenticationModule : IHttpModule
	{
		public void Init(HttpApplication app)
		{
			app.AuthenticateRequest += delegate(object sender, EventArgs e)
			{
				HttpContext context = ((HttpApplication)sender).Context;
				if(context.User == null)
					context.User = new WindowsPrincipal(WindowsIdentity.GetAnonymous());
			};
		}

		public void Dispose()
		{
		}
	}
}
