/*
 * Hosts DemoService in a console process at the address read from the ServiceBaseAddress setting,
 * opening a DomainServiceHost and closing it once a console line is read.
 */
using System;
using System.Configuration;
using System.ServiceModel.DomainServices.Hosting;

namespace DemoShell.Web.Services
{
    /// <summary>
    /// Hosts DemoService at the ServiceBaseAddress setting until Enter or Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var address = new Uri(ConfigurationManager.AppSettings["ServiceBaseAddress"]);
            var host = new DomainServiceHost(typeof(DemoService), address);
            host.Open();
            Console.WriteLine("DemoService listens at {0}; Enter or Ctrl+C stops it.", address);
            Console.ReadLine();
            host.Close();
        }
    }
}
