/*
 * Stand-in for the collection server that SoltaRel posts its reports to. It listens on the
 * loopback URL given on its command line, takes POSTs to /aar.do and reads the report header as
 * the library lays it out (big-endian numbers, strings as a 16-bit UTF-8 byte count and the
 * bytes). A report of protocol version 15 with an API key gets 200 OK, is saved as a numbered file
 * in the folder given on the command line and printed as one line; anything else gets 400 Bad
 * Request. It runs until stopped.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Text;

namespace SoltaRel.ReportServer
{
    public static class Program
    {
        private const ushort ReportProtocolVersion = 15;

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ReportServer <url, e.g. http://127.0.0.1:5088/> <folder for reports>");
                return;
            }
            Directory.CreateDirectory(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0] + "aar.do, saving reports in " + args[1]);
            int saved = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var stream = new MemoryStream();
                context.Request.InputStream.CopyTo(stream);
                byte[] body = stream.ToArray();
                ReportHeader header = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/aar.do"
                    ? ReportHeader.TryRead(body)
                    : null;
                if (header != null && header.Version == ReportProtocolVersion && header.ApiKey.Length > 0)
                {
                    string file;
                    do
                    {
                        file = Path.Combine(args[1], "report_" + (++saved).ToString("D4") + ".bin");
                    }
                    while (File.Exists(file));
                    File.WriteAllBytes(file, body);
                    context.Response.StatusCode = 200;
                    Console.WriteLine("Report " + Path.GetFileName(file) + ": protocol " + header.Version + ", API key '" + header.ApiKey
                        + "', app version '" + header.AppVersion + "', device '" + header.DeviceId + "', sessions " + header.Sessions
                        + ", " + body.Length + " bytes");
                }
                else
                {
                    context.Response.StatusCode = 400;
                    Console.WriteLine("Refused " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " (" + body.Length + " bytes) with 400");
                }
                context.Response.Close();
            }
        }
    }

    /// <summary>
    /// The fields of a report's header that the server tells of.
    /// </summary>
    internal sealed class ReportHeader
    {
        private byte[] _data;

        private int _position;

        public ushort Version { get; private set; }

        public string ApiKey { get; private set; }

        public string AppVersion { get; private set; }

        public string DeviceId { get; private set; }

        public ushort Sessions { get; private set; }

        /// <summary>
        /// Reads the header, or gives null when the body is too short for one.
        /// </summary>
        public static ReportHeader TryRead(byte[] data)
        {
            var header = new ReportHeader { _data = data };
            try
            {
                header.Version = header.ReadUInt16();
                header._position += 2 + 8 + 2 + 2 + 2 + 8; // response protocol, cache time and size, platform, agent version, time
                header.ApiKey = header.ReadString();
                header.AppVersion = header.ReadString();
                header._position += 2; // id hash type
                header.DeviceId = header.ReadString();
                header._position += 8 + 8; // first use and session times
                ushort properties = header.ReadUInt16();
                for (int i = 0; i < properties * 2; i++)
                {
                    header.ReadString();
                }
                header.Sessions = header.ReadUInt16();
                return header;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        private ushort ReadUInt16()
        {
            ushort value = BinaryPrimitives.ReadUInt16BigEndian(this._data.AsSpan(this._position, 2));
            this._position += 2;
            return value;
        }

        private string ReadString()
        {
            int length = this.ReadUInt16();
            string value = Encoding.UTF8.GetString(this._data.AsSpan(this._position, length));
            this._position += length;
            return value;
        }
    }
}
