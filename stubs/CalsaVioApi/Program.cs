// Stands in for the CalsaVio web API: starts the server (in-process for tests, or from the command line).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CalsaVioApi
{
    public static class Server
    {
        // Builds and starts the server on url (port 0 allowed) with fresh data from data.json; real address: app.Urls.First().
        public static WebApplication Start(string url)
        {
            var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            b.Logging.ClearProviders();
            b.WebHost.UseUrls(url);
            var app = b.Build();
            var api = new Api(Path.Combine(AppContext.BaseDirectory, "data.json"));
            // the app writes "api//CalsaVioX" and "//services/..": a doubled slash is one
            app.Use((ctx, next) => { ctx.Request.Path = new PathString(Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/")); return next(ctx); });
            app.Run(api.Handle);
            app.Lifetime.ApplicationStopped.Register(api.Cleanup);   // uploads live in a temp folder of this instance
            app.Start();
            return app;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            var app = Server.Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080");
            Console.WriteLine("CalsaVio API stand-in listening on " + app.Urls.First());
            app.WaitForShutdown();
        }
    }
}
