using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BackOffice.Tests
{
    // Runs the TorraTia service class as Program.Main creates it, in an application domain of its own that has the
    // service's configuration file (TorraTia.exe.config) and its own static state.
    public class ServiceHost : MarshalByRefObject
    {
        private TorraTia.TorraTia _service;

        public static ServiceHost Create(out AppDomain domain)
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var setup = new AppDomainSetup { ApplicationBase = directory, ConfigurationFile = Path.Combine(directory, "TorraTia.exe.config") };
            domain = AppDomain.CreateDomain("TorraTia", null, setup);
            var host = (ServiceHost)domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
            host.Create();
            return host;
        }

        public void Create()
        {
            _service = new TorraTia.TorraTia();
        }

        public void Start()
        {
            Invoke("OnStart", new object[] { new string[0] });
            for (var i = 0; i < 100 && Field("_failedLogTimer") == null; i++)
                Thread.Sleep(200);
        }

        public void Stop()
        {
            Invoke("OnStop");
        }

        public bool TimersRunning()
        {
            return Field("_salesTimer") != null && Field("_failedLogTimer") != null;
        }

        public string StoreInformation()
        {
            var defaults = TorraTia.Classes.StaticGlobalVariables.SystemDefaultList;
            return defaults == null ? null : string.Format("{0} {1} {2} {3}", defaults["Main_Store_ID"], defaults["Vat_Percentage"], TorraTia.Classes.StaticGlobalVariables.InclusiveVatFactor, TorraTia.Classes.StaticGlobalVariables.OnlineServiceAPI);
        }

        public void LoadStore()
        {
            ((Task)Invoke("SetStoreInformation")).Wait();
        }

        public void CheckOnlineTransactions()
        {
            ((Task)Invoke("CheckOnlineTransactions")).Wait();
        }

        public void ProcessErrorQueue()
        {
            var queue = Invoke("GetErrorQueue");
            ((Task)Invoke("ProcessErrorQueueItems", queue)).Wait();
        }

        private object Invoke(string method, params object[] args)
        {
            return typeof(TorraTia.TorraTia).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_service, args);
        }

        private object Field(string name)
        {
            return typeof(TorraTia.TorraTia).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_service);
        }
    }
}
