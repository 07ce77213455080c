/*
 * The start of the message service: sets up for the library what the web server would (the
 * application folder, an HttpContext whose session holds UserID 1), then runs
 * WMWinService.ProcessMessageLog pass after pass on this thread, pausing ServicePassInterval
 * milliseconds between passes. An exception out of a pass is printed and the next pass goes on.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;

namespace Bralerio.AppServices.Messaging
{
    public static class WMWinServiceStart
    {
        public static void Main()
        {
            SetUpContext(AppDomain.CurrentDomain.BaseDirectory);
            int pause = Convert.ToInt32(ConfigurationManager.AppSettings["ServicePassInterval"]);
            WMWinService service = new WMWinService();
            while (true)
            {
                try
                {
                    service.ProcessMessageLog();
                }
                catch (Exception e)
                {
                    Console.WriteLine(DateTime.Now + " " + e);
                }
                Thread.Sleep(pause);
            }
        }

        /// <summary>
        /// Makes an HttpContext with a session holding UserID 1 the current one of this thread. The
        /// settings are then read from web.config in appFolder.
        /// </summary>
        public static void SetUpContext(string appFolder)
        {
            // The application's path ends with a separator, as the code appends names to it.
            appFolder = appFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            AppDomain.CurrentDomain.SetData(".appPath", appFolder);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // Mono's web server marks its domains so; without it Mono reads <exe>.config, not web.config.
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("WMWinService",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = 1;
            HttpContext.Current = context;
        }
    }
}
