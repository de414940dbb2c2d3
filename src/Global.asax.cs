/*
 * Copies the LOS keyword list prepared by DeserializeEdocsProvider.Preload into application state
 * when the application starts, logging whether it was already filled; the other event handlers do
 * nothing.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;
using eDocument.Core;
using Common.Logging;

namespace NorlaDor
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            if (DeserializeEdocsProvider.LosEmneordCollection == null)
                log.DebugFormat("Application_Start, DeserializeEdocsProvider.LosEmneordCollection is null. ");
            else
                log.DebugFormat("Application_Start, DeserializeEdocsProvider.LosEmneordCollection is not null. ");

            // This may store null if Preload has not run before start-up; GetXmlData.CreateXml
            // then runs Preload itself on first use.
            HttpContext.Current.Application["losEmneordCollection"] = DeserializeEdocsProvider.LosEmneordCollection;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(Global).FullName);

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }


        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e)
        {
        }
    }
}
