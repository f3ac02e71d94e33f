// Stand-in for the tunnel broker (/nic/update), an IP-check service (/ip) and the version server (/currentver.php).
// Start: mono stubs/BrokerStub.exe PORT USER KEY TUNNELID VERSION
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TunnelBrokerUpdate
{
    public class BrokerStub
    {
        private HttpListener listener = new HttpListener();
        private string user, key, tunnelid, version;
        public string Address = string.Empty;

        public BrokerStub(int port, string user, string key, string tunnelid, string version)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.user = user;
            this.key = key;
            this.tunnelid = tunnelid;
            this.version = version;
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve(IAsyncResult ar)
        {
            HttpListenerContext c;
            try
            {
                c = listener.EndGetContext(ar);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(Answer(c.Request, c.Response));
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }

        private string Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string caller = request.RemoteEndPoint.Address.ToString(), myip = request.QueryString["myip"] ?? caller;
            IPAddress ip;
            if (request.Url.AbsolutePath == "/ip")
                return "Current IP Address: " + caller;
            if (request.Url.AbsolutePath == "/currentver.php")
                return version;
            if (request.Url.AbsolutePath != "/nic/update")
            {
                response.StatusCode = 404;
                return "not found";
            }
            if (request.QueryString["username"] != user || request.QueryString["password"] != key)
                return "badauth";
            if (request.QueryString["hostname"] != tunnelid)
                return "nohost";
            if (!IPAddress.TryParse(myip, out ip) || ip.AddressFamily != AddressFamily.InterNetwork || ip.ToString() != myip)
                return "bad myip " + myip;
            if (myip == Address)
                return "nochg " + myip;
            Console.WriteLine(tunnelid + ": " + Address + " -> " + myip);
            Address = myip;
            return "good " + myip;
        }

        static void Main(string[] args)
        {
            new BrokerStub(int.Parse(args[0]), args[1], args[2], args[3], args[4]).Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
