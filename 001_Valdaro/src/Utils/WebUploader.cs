/*
 * Sends a hand-built multipart/form-data POST. The public overloads check arguments and choose
 * timeouts. GetWork composes the text parts and closing delimiter and sums the exact body length.
 * The private overload then streams the header bytes, the file (copied in chunks by CopyFile) and
 * the closing delimiter. The request is unbuffered with a fixed Content-Length, so the bytes
 * written must match GetWork's total. Each step blocks the calling thread; progress and
 * cancellation go through the IBackgroundTaskProgress object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Globalization;

namespace Valdaro.Utils
{
    public class WebUploader
    {
        public void UploadPostAsync(Uri address, IDictionary<string, string> fields, IBackgroundTaskProgress progress)
        {
            // Fields-only post with a 60000 ms (one minute) overall timeout, instead of the 450000
            // ms that the file-taking overloads pass.
            this.UploadPostAsync(address, null, null, fields, 60000, 30000, progress);
        }

        public void UploadPostAsync(Uri address, string fileName, IDictionary<string, string> fields, IBackgroundTaskProgress progress)
        {
            this.UploadPostAsync(address, fileName, "file", fields, progress);
        }

        public void UploadPostAsync(Uri address, string fileName, string fileFieldName, IDictionary<string, string> fields, IBackgroundTaskProgress progress)
        {
            // A null or empty file name is accepted only when there are fields to send; with
            // neither, ArgumentNullException is thrown.
            if (fileName == null || fileName.Length == 0)
            {
                if (fields == null || fields.Count == 0)
                {
                    throw new ArgumentNullException("fileName");
                }
                // An empty name posts the fields alone.
                fileName = null;
            }

            if (fileName != null)
            {
                if (!File.Exists(fileName))
                {
                    throw new FileNotFoundException("File not found", fileName);
                }
                // Resolved against the current directory now, so GetWork and CopyFile later open
                // this same file.
                fileName = Path.GetFullPath(fileName);
            }

            // 450000 ms gives seven and a half minutes for the whole request; 30000 ms limits each
            // single read or write on the stream.
            this.UploadPostAsync(address, fileName, fileFieldName, fields, 450000, 30000, progress);
        }

        private void UploadPostAsync(Uri address, string fileName, string fileFieldName, IDictionary<string, string> fields, int timeout, int readWriteTimeout, IBackgroundTaskProgress progress)
        {
            string contentType = null;
            long contentLength = 0;
            byte[] formHeaderBytes = null;
            byte[] boundaryBytes = null;

            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // The length has to be known before the request is built, because ContentLength is set
            // up front and write buffering is off.
            this.GetWork(fileName, fileFieldName, fields, ref contentType, ref contentLength, ref formHeaderBytes, ref boundaryBytes);

            try
            {
                HttpWebRequest request = WebRequest.Create(address) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = contentType;
                request.ContentLength = contentLength;
                // With redirects off, a 302 Found response reaches the status check below, where
                // it counts as success.
                request.AllowAutoRedirect = false;
                request.AllowWriteStreamBuffering = false;
                request.Timeout = timeout;
                request.ReadWriteTimeout = readWriteTimeout;
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;

                Stream stream = request.GetRequestStream();
                
                stream.Write(formHeaderBytes, 0, formHeaderBytes.Length);
                
                if (fileName != null)
                {
                    this.CopyFile(new FileInfo(fileName), stream, progress);
                }

                if (progress.Cancelled)
                {
                    // A cancelled copy leaves fewer bytes than ContentLength promised. Closing
                    // such a stream raises WebException, which is swallowed here, and no response
                    // is requested.
                    try
                    {
                        stream.Close();
                    }
                    catch (WebException)
                    {
                    }
                }
                else
                {
                    stream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    stream.Close();

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Found)
                        {
                            progress.Progress = 100;
                        }
                        else
                        {
                            // GetResponse itself throws WebException for 4xx and 5xx, so this line
                            // is reached by statuses such as 201 or 204. As a plain Exception, it
                            // passes the catch below untouched.
                            throw new Exception("Upload incomplete");
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // Timeouts become a bare "Timeout" exception; any other WebException is traced,
                // then replaced by "Upload aborted".
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    throw new Exception("Timeout");
                }
                ValdaroTrace.Instance.TraceError(e.Message);
                ValdaroTrace.Instance.TraceInfo(e.ToString());
                ValdaroTrace.Instance.TraceInfo(e.StackTrace);
                throw new Exception("Upload aborted");
            }
        }        

        private void GetWork(string fileName, string fileFieldName, IDictionary<string, string> fields, ref string contentType, ref long contentLength, ref byte[] formHeaderBytes, ref byte[] boundaryBytes)
        {
            string boundary = "---------------------";
            // The boundary is 21 dashes plus the tick count in lowercase hex. If Ticks were 255,
            // it would be 21 dashes then "ff", 23 characters in all.
            string boundaryNumber = boundary + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
            contentType = "multipart/form-data; boundary=" + boundaryNumber;

            long length = 0;
            StringBuilder formHeader = new StringBuilder();

            if (fields != null)
            {
                foreach (KeyValuePair<string, string> pair in fields)
                {
                    formHeader.Append("--").Append(boundaryNumber).Append("\r\n").Append("Content-Disposition: form-data; name=\"").Append(pair.Key).Append("\"").Append("\r\n\r\n");
                    formHeader.Append(pair.Value);
                    formHeader.Append("\r\n");
                }
            }
            if (fileName != null)
            {
                FileInfo fi = new FileInfo(fileName);

                formHeader.Append("--").Append(boundaryNumber).Append("\r\n").Append("Content-Disposition: form-data; name=\"" + fileFieldName + "\"; filename=\"").Append(fi.Name).Append("\"\r\n");
                formHeader.Append("Content-Type: ").Append("application/octet-stream").Append("\r\n\r\n");

                // The file size is fixed here, so the file must keep that size until CopyFile
                // ends, or the body won't match ContentLength.
                length += fi.Length;
            }

            // The length counts UTF-8 bytes, not characters, so a field value "é" adds two bytes.
            formHeaderBytes = Encoding.UTF8.GetBytes(formHeader.ToString());

            length += formHeaderBytes.Length;

            // The line break before the closing delimiter ends the file part; a field part already
            // ends with its own.
            boundaryBytes = Encoding.ASCII.GetBytes((fileName != null ? "\r\n" : "") + "--" + boundaryNumber + "--\r\n");
            // With the 23-character boundary above, the closing delimiter is 31 bytes when a file
            // is included and 29 when it is not.
            length += boundaryBytes.Length;

            contentLength = length;
        }

        private void CopyFile(FileInfo fi, Stream str, IBackgroundTaskProgress progress)
        {
            Stream fileStream = null;
            try
            {
                fileStream = fi.OpenRead();

                byte[] bytes = new byte[4096];
                long totalBytesRead = 0;
                int readBytes;

                // CancelPending is checked before each 4096-byte read. A zero-length file ends on
                // the first read and never reaches the division below.
                while (!progress.CancelPending && (readBytes = fileStream.Read(bytes, 0, 4096)) > 0)
                {
                    str.Write(bytes, 0, readBytes);

                    totalBytesRead += readBytes;
                    if (progress != null)
                    {
                        // This is the percent of the file written, rounded down: 8192 of 20000
                        // bytes gives 819200 / 20000 = 40.
                        progress.Progress = (int)((totalBytesRead * 100) / fi.Length);
                    }                    
                }

                if (progress.CancelPending)
                {
                    // UploadPostAsync reads this flag to skip the closing delimiter and the
                    // response.
                    progress.Cancelled = true;
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
    }
}
