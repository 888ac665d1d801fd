/*
 * Static helpers over HttpWebRequest that download a URL into a local file, upload one file as
 * multipart/form-data, GET a JSON body and deserialize it, and POST plain text. Each call builds
 * its own request and, when a headers dictionary is given, adds every entry to that request before
 * sending. Failures are handled differently: Get turns any exception into a null result, while
 * DownloadFile, UploadFile and Post let exceptions reach the caller.
 */
using Com.Valrara.Common.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Com.Valrara.Common.Util
{

    public class HttpUtil
    {

        /// <summary>
        /// Streams the response body into fileName, creating or overwriting it (FileMode.Create),
        /// and returns "Sucess" once the whole body has been copied; any exception is rethrown.
        /// </summary>
        public static string DownloadFile(string url, string fileName)
        {
            string result = string.Empty;
            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();


                //创建本地文件写入流
                Stream stream = new FileStream(fileName, FileMode.Create);


                byte[] bArr = new byte[1024];
                // Read returns 0 only at end of stream, so the loop writes exactly size bytes each
                // pass; the last chunk is usually shorter than 1024.
                int size = responseStream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    stream.Write(bArr, 0, size);
                    size = responseStream.Read(bArr, 0, bArr.Length);
                }
                stream.Close();
                responseStream.Close();
                httpResponse.Close();
                httpRequest.Abort();
                result = "Sucess";

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <param name="fileName">全部路径+文件名</param>
        public static string UploadFile(string url, string fileName, Dictionary<string, string> headers)
        {
            // Sends fileName as the single form part "fileUpload" and returns the server's
            // response text; a missing file throws before any request is made.
            if (!System.IO.File.Exists(fileName))
            {
                throw new Exception("文件不存在");
            }

            FileInfo f = new FileInfo(fileName);

            // The same value goes into the Content-Type header below, so the server can find the
            // part delimiters, which are "--" plus this value, with a trailing "--" on the closing
            // one.
            var boundary = "--BribeFenBoundary--";
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (headers != null)
            {
                foreach (var kv in headers)
                {
                    request.Headers.Add(kv.Key, kv.Value);
                }
            }
            // The body is written as: opening delimiter line, part headers, blank line, raw file
            // bytes, then CRLF and the closing delimiter.
            byte[] before_http_byte = Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
            byte[] after_http_byte = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            StringBuilder sb = new StringBuilder();
            sb.Append("Content-Disposition: form-data; name=\"fileUpload\"; filename=\"" + f.Name + "\"\r\n");
            sb.Append("Content-Type: application/octet-stream; charset=utf-8");
            sb.Append("\r\n\r\n");
            var file_http_byte = Encoding.UTF8.GetBytes(sb.ToString());

            // The whole file is read into memory before the request stream is opened.
            var file_byte = File.ReadAllBytes(fileName);



            request.Method = "post";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // 200000 ms gives an upload 200 seconds, ten times the 20 seconds Get allows.
            request.Timeout = 200000;

            // Method and ContentType must already be set here; opening the request stream starts
            // the request.
            var requestStream = request.GetRequestStream();
            requestStream.Write(before_http_byte, 0, before_http_byte.Length);
            requestStream.Write(file_http_byte, 0, file_http_byte.Length);
            requestStream.Write(file_byte, 0, file_byte.Length);
            requestStream.Write(after_http_byte, 0, after_http_byte.Length);
            requestStream.Close();

            // GetResponse throws a WebException for non-success status codes, so a rejected upload
            // surfaces as an exception rather than a result string.
            var response = request.GetResponse();



            var reader = new StreamReader(response.GetResponseStream());
            var result = reader.ReadToEnd();
            reader.Close();


            response.Close();

            return result;
        }

        public static TQ Get<TQ>(string url) where TQ : class
        {
            // Same as the overload below with no extra headers.
            return Get<TQ>(url, null);
        }

        /// <summary>
        /// Returns null on any failure: connection error, timeout, non-success status or JSON that
        /// does not fit TQ, so callers cannot tell a failure from a body of "null".
        /// </summary>
        public static TQ Get<TQ>(string url, Dictionary<string, string> headers) where TQ : class
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                if (headers != null)
                {
                    foreach (var kv in headers)
                    {
                        request.Headers.Add(kv.Key, kv.Value);
                    }
                }

                // Timeout bounds getting the response and ReadWriteTimeout bounds reads of the
                // body; both are 20 seconds.
                request.Timeout = 20000;
                request.ReadWriteTimeout = 20000;

                var response = request.GetResponse() as HttpWebResponse;

                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string data = sr.ReadToEnd();
                sr.Close();
                response.Close();
                var result = JsonConvert.DeserializeObject<TQ>(data);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends postData as UTF-8 text/plain and returns the response body decoded as UTF-8;
        /// errors are not caught.
        /// </summary>
        public static string Post(string url, string postData, Dictionary<string, string> headers)
        {
            var strResp = "";

            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);

            if (headers != null)
            {
                foreach (var kv in headers)
                {
                    request.Headers.Add(kv.Key, kv.Value);
                }
            }

            request.Method = "post";

            request.ContentType = "text/plain;charset=utf-8";

            byte[] strRequestBytes = Encoding.UTF8.GetBytes(postData);

            // The length is the UTF-8 byte count, not the character count: "abc中" is 4 characters
            // but 6 bytes.
            request.ContentLength = strRequestBytes.Length;

            using (Stream instr = request.GetRequestStream())
            {

                instr.Write(strRequestBytes, 0, strRequestBytes.Length);

                instr.Close();
            }

            using (StreamReader sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {
                strResp = sr.ReadToEnd();

            }
            return strResp;


        }
    }
}
