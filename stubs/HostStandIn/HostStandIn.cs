// Stand-in for the program's web host, which can't be had here: a small HTTPS server on a loopback
// port with its own SQLite database and the self-signed certificate host.pfx (host.crt, for 127.0.0.1).
// It does the work of the addresses the program calls:
//   /pda/ishop_cebace.php  FUNCTION=1 stores the uploaded movements (XFILE) and answers OK=1;
//   /ishop/ishop_xml.php   runs QUERY with its ? marks bound to PARAM1, PARAM2, ... and answers
//                          the rows as DataSet XML with schema;
//   /pda/celicense.php     the licence server, which always refuses: it gives no licence.
// Requests sent through it as a proxy (http_proxy) arrive in proxy form and are served the same.
// The upload and the query carry the reseller's password and are served over TLS only; plain HTTP
// on the same port serves the licence address alone.
// Usage: mono HostStandIn.exe PORT [DBFILE]   (DBFILE defaults to host.db)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using Mono.Data.Sqlite;

namespace com.bratanix.stubs
{
    public class HostStandIn
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private TcpListener listener;
        private string db;
        public X509Certificate2 Certificate { get; private set; }

        public static void Main(string[] args)
        {
            HostStandIn h = Start(Convert.ToInt32(args[0]), args.Length > 1 ? args[1] : "host.db");
            Console.WriteLine("Listening on 127.0.0.1:" + h.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Creates the database's tables when missing and serves requests on a background thread.
        /// </summary>
        public static HostStandIn Start(int port, string dbFile)
        {
            HostStandIn h = new HostStandIn();
            h.db = "Data Source=" + dbFile;
            h.execute("CREATE TABLE IF NOT EXISTS reseller (RESELID INT PRIMARY KEY, PASSWD NVARCHAR(20), AGENTID INT)");
            h.execute("CREATE TABLE IF NOT EXISTS received (ULOGIN NVARCHAR(20), ICODE NVARCHAR(50), ISUBCODE NVARCHAR(20), " +
                "IUNIT NVARCHAR(10), IQUA NUMERIC(15,4), ITRANSDAYTI DATETIME, IWAREHOUSE INT, IPOSITION NVARCHAR(50))");
            h.Certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host.pfx"), "");
            h.listener = new TcpListener(IPAddress.Loopback, port);
            h.listener.Start();
            Thread t = new Thread(h.serve);
            t.IsBackground = true;
            t.Start();
            return h;
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void serve()
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                using (c)
                {
                    try
                    {
                        // A connection that opens with a TLS handshake record (0x16) is served over TLS.
                        Stream s = c.GetStream();
                        byte[] b = new byte[1];
                        if (c.Client.Receive(b, SocketFlags.Peek) == 1 && b[0] == 0x16)
                        {
                            SslStream ssl = new SslStream(s);
                            ssl.AuthenticateAsServer(Certificate);
                            s = ssl;
                        }
                        handle(s);
                    }
                    catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
                }
            }
        }

        private void handle(Stream ns)
        {
            // The head up to the empty line, then Content-Length bytes of body.
            List<byte> head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = ns.ReadByte();
                if (b < 0) return;
                head.Add((byte)b);
            }
            string[] lines = Latin1.GetString(head.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string target = lines[0].Split(' ')[1];
            NameValueCollection headers = new NameValueCollection();
            for (int i = 1; i < lines.Length; i++)
            {
                int k = lines[i].IndexOf(':');
                if (k > 0) headers[lines[i].Substring(0, k).Trim()] = lines[i].Substring(k + 1).Trim();
            }
            if (string.Compare(headers["Expect"], "100-continue", true) == 0) send(ns, "100 Continue", null);
            byte[] body = new byte[Convert.ToInt32(headers["Content-Length"] ?? "0")];
            for (int n = 0, r; n < body.Length; n += r)
            {
                r = ns.Read(body, n, body.Length - n);
                if (r <= 0) return;
            }
            // A proxy-form target (http://host/path?query) is served as its path.
            if (target.StartsWith("http://")) target = target.Substring(target.IndexOf('/', 7));
            string path = target.Split('?')[0];
            NameValueCollection f = HttpUtility.ParseQueryString(target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "");
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            string ctype = headers["Content-Type"] ?? "";
            if (ctype.StartsWith("multipart/form-data")) parse_multipart(body, ctype.Substring(ctype.IndexOf("boundary=") + 9), f, files);
            else if (ctype.StartsWith("application/x-www-form-urlencoded")) f.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));

            string reply;
            if (!(ns is SslStream) && path != "/pda/celicense.php") { send(ns, "403 Forbidden", "HTTPS only: " + path); return; }
            if (path == "/pda/ishop_cebace.php") reply = upload(f, files);
            else if (path == "/ishop/ishop_xml.php") reply = query(f);
            else if (path == "/pda/celicense.php") reply = "STATUS=REFUSED\nERR=No license is given for " + f["PROG"] + " " + f["VER"] + " on " + f["ID"] + "\n";
            else { send(ns, "404 Not Found", "Not found: " + path); return; }
            send(ns, "200 OK", reply);
        }

        private static void send(Stream ns, string status, string text)
        {
            byte[] b = text == null ? new byte[0] : Encoding.UTF8.GetBytes(text);
            string h = "HTTP/1.1 " + status + "\r\n";
            if (text != null) h += "Content-Type: text/plain; charset=utf-8\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n";
            byte[] hb = Latin1.GetBytes(h + "\r\n");
            ns.Write(hb, 0, hb.Length);
            ns.Write(b, 0, b.Length);
        }

        private static void parse_multipart(byte[] body, string boundary, NameValueCollection f, Dictionary<string, byte[]> files)
        {
            string s = Latin1.GetString(body);
            foreach (string part in s.Split(new string[] { "--" + boundary }, StringSplitOptions.None))
            {
                int k = part.IndexOf("\r\n\r\n");
                if (k < 0) continue;
                string ph = part.Substring(0, k);
                string data = part.Substring(k + 4);
                if (data.EndsWith("\r\n")) data = data.Substring(0, data.Length - 2);
                int n = ph.IndexOf("name=\"");
                if (n < 0) continue;
                string name = ph.Substring(n + 6, ph.IndexOf('"', n + 6) - n - 6);
                if (ph.Contains("filename=\"")) files[name] = Latin1.GetBytes(data);
                else f.Add(name, Encoding.UTF8.GetString(Latin1.GetBytes(data)));
            }
        }

        private bool login(NameValueCollection f)
        {
            object n = scalar("SELECT COUNT(*) FROM reseller WHERE RESELID=@p1 AND PASSWD=@p2", f["RESELID"], f["REPASS"]);
            return Convert.ToInt32(n) > 0;
        }

        // FUNCTION=1: each line of XFILE holds ICODE, ISUBCODE, IUNIT, IQUA, ITRANSDAYTI,
        // IWAREHOUSE, IPOSITION, tab-separated; all are stored with ULOGIN, or none.
        private string upload(NameValueCollection f, Dictionary<string, byte[]> files)
        {
            if (!login(f)) return "ERR=Wrong login or password\n";
            if (f["FUNCTION"] != "1") return "ERR=Unknown function " + f["FUNCTION"] + "\n";
            if (!files.ContainsKey("XFILE")) return "ERR=No file uploaded\n";
            string[] lines = Encoding.UTF8.GetString(files["XFILE"]).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            using (SqliteConnection c = new SqliteConnection(db))
            {
                c.Open();
                SqliteTransaction tr = c.BeginTransaction();
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] v = lines[i].Split('\t');
                    decimal qua;
                    DateTime dt;
                    int wh;
                    if (v.Length != 7 || !decimal.TryParse(v[3], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out qua) ||
                        !DateTime.TryParse(v[4], out dt) || !int.TryParse(v[5], out wh))
                    {
                        tr.Rollback();
                        return "ERR=Malformed line " + (i + 1) + "\n";
                    }
                    SqliteCommand cmd = c.CreateCommand();
                    cmd.CommandText = "INSERT INTO received VALUES (@u, @c, @s, @n, @q, @d, @w, @p)";
                    cmd.Parameters.Add(new SqliteParameter("@u", f["ULOGIN"]));
                    cmd.Parameters.Add(new SqliteParameter("@c", v[0]));
                    cmd.Parameters.Add(new SqliteParameter("@s", v[1]));
                    cmd.Parameters.Add(new SqliteParameter("@n", v[2]));
                    cmd.Parameters.Add(new SqliteParameter("@q", qua));
                    cmd.Parameters.Add(new SqliteParameter("@d", dt));
                    cmd.Parameters.Add(new SqliteParameter("@w", wh));
                    cmd.Parameters.Add(new SqliteParameter("@p", v[6]));
                    cmd.ExecuteNonQuery();
                }
                tr.Commit();
            }
            return "OK=1\n";
        }

        private string query(NameValueCollection f)
        {
            if (!login(f)) return "ERR=Wrong login or password\n";
            List<string> ps = new List<string>();
            for (int i = 1; f["PARAM" + i] != null; i++) ps.Add(f["PARAM" + i]);
            DataSet ds = new DataSet("NewDataSet");
            try
            {
                using (SqliteConnection c = new SqliteConnection(db))
                {
                    c.Open();
                    SqliteCommand cmd = command(c, f["QUERY"], ps.ToArray());
                    DataTable dt = new DataTable("Table");
                    using (SqliteDataReader r = cmd.ExecuteReader()) dt.Load(r);
                    ds.Tables.Add(dt);
                }
            }
            catch (Exception ex) { return "ERR=" + ex.Message + "\n"; }
            StringWriter sw = new StringWriter();
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        private static SqliteCommand command(SqliteConnection c, string sql, params string[] ps)
        {
            SqliteCommand cmd = c.CreateCommand();
            cmd.CommandText = sql;
            foreach (string p in ps) cmd.Parameters.Add(new SqliteParameter(DbType.String, (object)p));
            return cmd;
        }

        private object scalar(string sql, params string[] ps)
        {
            using (SqliteConnection c = new SqliteConnection(db))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < ps.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + (i + 1), ps[i]));
                return cmd.ExecuteScalar();
            }
        }

        private void execute(string sql)
        {
            using (SqliteConnection c = new SqliteConnection(db))
            {
                c.Open();
                command(c, sql).ExecuteNonQuery();
            }
        }
    }
}
