// Stand-in for the check-ip web service that NetworkStatus asks: an HTTP listener on 127.0.0.1 that answers each request with the caller's address.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Answers every HTTP request with the caller's IP address as plain text, the answer NetworkStatus parses. The game
/// asks "http://checkip.example/..."; setting env GAME_CHECKIP_URL to <see cref="Url"/> points it here.
/// </summary>
public static class CheckIpService
{
    private const int MaxRequestHead = 64 * 1024;

    private static readonly object gate = new object();
    private static TcpListener listener;

    public static bool Running
    {
        get
        {
            lock (gate)
            {
                return listener != null;
            }
        }
    }

    /// <summary>The port listened on, while running.</summary>
    public static int Port { get; private set; }

    /// <summary>The service's address, e.g. "http://127.0.0.1:5123".</summary>
    public static string Url
    {
        get { return "http://127.0.0.1:" + Port; }
    }

    /// <summary>Listens on 127.0.0.1 at the port (0: a free one) and gives the port.</summary>
    public static int Start(int port)
    {
        lock (gate)
        {
            if (listener != null)
                throw new InvalidOperationException("The check-ip service runs already, on port " + Port);

            TcpListener started = new TcpListener(IPAddress.Loopback, port);
            started.Start();
            listener = started;
            Port = ((IPEndPoint)started.LocalEndpoint).Port;
            Task.Run(() => AcceptLoop(started));
            return Port;
        }
    }

    public static void Stop()
    {
        lock (gate)
        {
            if (listener == null)
                return;

            listener.Stop();
            listener = null;
        }
    }

    private static async Task AcceptLoop(TcpListener from)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await from.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                // Stopped.
                return;
            }

            _ = Task.Run(() => Answer(client));
        }
    }

    private static void Answer(TcpClient client)
    {
        using (client)
        {
            try
            {
                client.ReceiveTimeout = 5000;
                client.SendTimeout = 5000;
                NetworkStream stream = client.GetStream();
                SkipRequestHead(stream);

                IPAddress caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                if (caller.IsIPv4MappedToIPv6)
                    caller = caller.MapToIPv4();

                byte[] body = Encoding.ASCII.GetBytes(caller.ToString());
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
        }
    }

    /// <summary>Reads the request line and headers, up to the empty line that ends them.</summary>
    private static void SkipRequestHead(NetworkStream stream)
    {
        int matched = 0;
        for (int read = 0; read < MaxRequestHead && matched < 4; read++)
        {
            int b = stream.ReadByte();
            if (b < 0)
                return;

            // Matches "\r\n\r\n".
            matched = b == (matched % 2 == 0 ? '\r' : '\n') ? matched + 1 : (b == '\r' ? 1 : 0);
        }
    }
}
