using System;
using System.Threading;
using Microsoft.Owin.Hosting;
using Owin;

namespace GovernMetadata.ExampleHost
{
    /// <summary>
    /// An example host for the module: serves it on a loopback URL (the first argument) until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:9000/";
            var config = ExampleHost.Configure();

            using (WebApp.Start(url, app => app.UseWebApi(config)))
            {
                Console.WriteLine($"Serving the GovernMetadata module on {url}api/meldevia/governmetadata/v1/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
