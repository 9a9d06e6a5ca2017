// Stand-in for the Windows service control manager's System.ServiceProcess.ServiceController,
// which throws NotImplementedException under Mono. ArkUpdater compiles it only off Windows.
// It keeps the service's state in a file in the temp folder; a service never stopped is Running.
using System.IO;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private readonly string stateFile;

        public ServiceController(string name)
        {
            stateFile = Path.Combine(Path.GetTempPath(), name + ".service");
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(stateFile))
                    return ServiceControllerStatus.Running;
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(stateFile));
            }
        }

        public void Stop()
        {
            File.WriteAllText(stateFile, ServiceControllerStatus.Stopped.ToString());
        }

        public void Start()
        {
            File.WriteAllText(stateFile, ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Threading.Thread.Sleep(250);
        }
    }
}
