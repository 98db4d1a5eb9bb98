// Stand-in for the Solredex CC server (account web service and IM UDP port), for running the controls here.
using System;
using System.Threading;

namespace Solredex.CC.ServerStub
{
    public static class Program
    {
        /// <summary> ServerStub &lt;HTTP port&gt; &lt;UDP port&gt; &lt;data file&gt;
        /// </summary>
        public static void Main(string[] args)
        {
            StubServer server = new StubServer(args[2]);
            server.Start(int.Parse(args[0]), int.Parse(args[1]));
            Console.WriteLine("account web service http://127.0.0.1:{0}, IM server udp {1}", args[0], server.UdpEndPoint);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
