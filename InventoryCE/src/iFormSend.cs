/*
 * Builds a multipart/form-data body in memory from the constructor's fields and the files given to
 * AddFile, POSTs it to the url, and returns the whole reply as UTF-8 text or as a DataSet read
 * from XML. Both Execute methods go through post(), which returns null after a WebException and
 * leaves that exception's text in message. Execute also returns null, with the reply text in
 * message, when the reply cannot be read as XML. Each call rebuilds the body from the current
 * collections, so files must be added before the Execute call that should send them.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Text;

namespace com.bratanix
{
    /// <summary>
    /// Posts form fields, with files, to a url as multipart/form-data and reads the reply.
    /// On failure the Execute methods return null and message says why.
    /// </summary>
    public class iFormSend
    {
        public string message;
        private string url;
        private NameValueCollection fields;
        private NameValueCollection files = new NameValueCollection();

        public iFormSend(string url, NameValueCollection fields)
        {
            this.url = url;
            this.fields = fields;
        }

        public void AddFile(string field, string path)
        {
            files.Add(field, path);
        }

        public string ExecuteStr()
        {
            byte[] reply = post();
            // A failed post has already set message, so null is passed on without touching it.
            if (reply == null) return null;
            return Encoding.UTF8.GetString(reply);
        }

        /// <summary>
        /// The reply read as a DataSet; the schema in the reply gives the column types.
        /// </summary>
        public DataSet Execute()
        {
            byte[] reply = post();
            if (reply == null) return null;
            DataSet ds = new DataSet();
            try
            {
                ds.ReadXml(new MemoryStream(reply));
            }
            catch
            {
                // A reply that is not DataSet XML, such as an ERR= line, is kept whole in message
                // so the caller can show it.
                message = Encoding.UTF8.GetString(reply);
                return null;
            }
            return ds;
        }

        private byte[] post()
        {
            // The tick count in hex makes the boundary differ from one call to the next, e.g.
            // "----iFormSend" followed by something like 8dc1f0a2b3c4d5e.
            string boundary = "----iFormSend" + DateTime.Now.Ticks.ToString("x");
            MemoryStream body = new MemoryStream();
            // A key added more than once is sent as one part, because the NameValueCollection
            // indexer joins all its values with commas.
            foreach (string k in fields.Keys)
            {
                write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + k + "\"\r\n\r\n" + fields[k] + "\r\n");
            }
            foreach (string k in files.Keys)
            {
                write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + k + "\"; filename=\"" +
                    Path.GetFileName(files[k]) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                // The file is read before the try block, so a missing or unreadable file throws to
                // the caller instead of setting message.
                byte[] data = File.ReadAllBytes(files[k]);
                body.Write(data, 0, data.Length);
                write(body, "\r\n");
            }
            write(body, "--" + boundary + "--\r\n");
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                // The length is known up front because the whole body is built before the request
                // is opened.
                req.ContentLength = body.Length;
                using (Stream s = req.GetRequestStream())
                {
                    body.WriteTo(s);
                }
                using (WebResponse resp = req.GetResponse())
                using (Stream rs = resp.GetResponseStream())
                {
                    MemoryStream ms = new MemoryStream();
                    rs.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (WebException ex)
            {
                // An HTTP error status also ends up here, since GetResponse raises a WebException
                // for it; other exception types reach the caller.
                message = ex.Message;
                return null;
            }
        }

        private static void write(MemoryStream ms, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            ms.Write(b, 0, b.Length);
        }
    }
}
