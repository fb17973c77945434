// A plain stand-in for the sound processor unit, not the unit itself: it listens on TCP and
// answers the library's text commands ("name\tp1\tp2...\r") as the library expects, so that the
// programs can connect and run where no unit is at hand. It keeps, while it runs, the last value
// set under each command name and its leading parameters.
//   dotnet run --project stubs/UnitStandIn [address [port]]     (default 127.0.0.1 10001)
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnitStandIn
{
    public static class Program
    {
        private static readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? int.Parse(args[1]) : 10001;
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("Unit stand-in listening on {0}:{1}", address, port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StringBuilder line = new StringBuilder();
                byte[] buffer = new byte[4096];
                int count;
                try
                {
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
                        {
                            if (c != '\r')
                            {
                                if (c != '\n')
                                    line.Append(c);
                                continue;
                            }
                            byte[] reply = Encoding.ASCII.GetBytes(Answer(line.ToString()) + "\r");
                            stream.Write(reply, 0, reply.Length);
                            line.Clear();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Connection closed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Echoes the parameters, then the value last stored under the name and all the
        /// parameters (0 when never set). The trailing parameter is stored under the name and the
        /// parameters before it, since the stand-in cannot tell a set from a read: a set of
        /// "name\tch\tvalue" is answered by a later read "name\tch".
        /// </summary>
        private static string Answer(string line)
        {
            string[] fields = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 0 || !fields[0].StartsWith("jsd60."))
                return "Bad command";
            string parameters = string.Join("\t", fields, 1, fields.Length - 1);
            string value;
            lock (_values)
            {
                if (!_values.TryGetValue(string.Join("\t", fields), out value))
                    value = "0";
                if (fields.Length > 1)
                    _values[string.Join("\t", fields, 0, fields.Length - 1)] = fields[fields.Length - 1];
            }
            return parameters.Length == 0 ? value : parameters + "\t" + value;
        }
    }
}
