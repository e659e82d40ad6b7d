// Stand-in for the application server: hosts KNmPaturWCFService until the process is ended.
using System;
using System.Threading;

namespace KNmPaturWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: mono KNmPaturWCF.exe port user password");
                Environment.Exit(2);
            }
            KNmPaturWCFService.Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("listening on net.tcp://127.0.0.1:{0}/IKNmPaturWCF", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
