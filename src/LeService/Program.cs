using System.ServiceProcess;

namespace LeService
{
    static class Program
    {
        /// <summary>
        ///  Основная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until the service control manager stops Service1.
            ServiceBase.Run(new Service1());
        }
    }
}
