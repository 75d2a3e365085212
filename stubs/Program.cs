// Stand-in for the SSO server and the API gateway: runs StubServer on the prefix given as the
// argument (default http://127.0.0.1:5080/) until it is stopped.
using System;
using System.Threading;

namespace mock.stubs
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            using (new StubServer(prefix))
            {
                Console.WriteLine("SSO server and API gateway stand-in listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
