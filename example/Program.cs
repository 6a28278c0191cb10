using System;
using EcrLibrary;

namespace Example
{
    /// <summary>
    /// A cash register's use of EcrLibrary: start the library, link to the terminal, stop.
    /// The terminal's address is the first argument (default: this machine).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            Console.WriteLine("Library version: " + EcrLib.getVersion());
            if (EcrLib.initialize() != ecr_status.ECR_OK)
            {
                Console.WriteLine("initialize failed");
                return 1;
            }
            Console.WriteLine("Link to " + address + ": " + EcrLib.setTcpIpLink(address, 3000, 30000));
            EcrLib.cleanup();
            return 0;
        }
    }
}
