// Stand-in for Silverlight's WebClient, built on HttpClient (which honours http_proxy).
// Completions are posted to the UI thread, never raised inside the call that started them.
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Silverlight;

namespace System.Net
{
    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);
    public delegate void OpenWriteCompletedEventHandler(object sender, OpenWriteCompletedEventArgs e);
    public delegate void WriteStreamClosedEventHandler(object sender, WriteStreamClosedEventArgs e);

    public class OpenReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal OpenReadCompletedEventArgs(Stream result, Exception error) : base(error, false, null) { Result = result; }
        public Stream Result { get; }
    }

    public class OpenWriteCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal OpenWriteCompletedEventArgs(Stream result) : base(null, false, null) { Result = result; }
        public Stream Result { get; }
    }

    public class WriteStreamClosedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public class WebClient
    {
        readonly HttpClient http = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        public event OpenReadCompletedEventHandler OpenReadCompleted;
        public event OpenWriteCompletedEventHandler OpenWriteCompleted;
        public event WriteStreamClosedEventHandler WriteStreamClosed;

        public void OpenReadAsync(Uri address)
        {
            Send(new HttpRequestMessage(HttpMethod.Get, address), (body, error) =>
                OpenReadCompleted?.Invoke(this, new OpenReadCompletedEventArgs(body == null ? null : new MemoryStream(body), error)));
        }

        // The stream is POSTed when it is closed; WriteStreamClosed follows the reply.
        public void OpenWriteAsync(Uri address)
        {
            WriteStream stream = new WriteStream();
            stream.Closed = data => Send(new HttpRequestMessage(HttpMethod.Post, address) { Content = new ByteArrayContent(data) },
                (body, error) => WriteStreamClosed?.Invoke(this, new WriteStreamClosedEventArgs { Error = error }));
            Host.Post(() => OpenWriteCompleted?.Invoke(this, new OpenWriteCompletedEventArgs(stream)));
        }

        /// <summary>
        /// A cancelled request completes here with Error set and Cancelled false, and since the
        /// token source is never renewed, every later request on this client fails too;
        /// Silverlight's WebClient reports a cancel with Cancelled true and can be used again.
        /// </summary>
        public void CancelAsync() => cancel.Cancel();

        void Send(HttpRequestMessage request, Action<byte[], Exception> completed)
        {
            Task.Run(async () =>
            {
                byte[] body = null;
                Exception error = null;
                try
                {
                    HttpResponseMessage response = await http.SendAsync(request, cancel.Token);
                    response.EnsureSuccessStatusCode();
                    body = await response.Content.ReadAsByteArrayAsync();
                }
                catch (Exception e)
                {
                    error = e;
                }
                Host.Post(() => completed(body, error));
            });
        }

        class WriteStream : MemoryStream
        {
            internal Action<byte[]> Closed;

            protected override void Dispose(bool disposing)
            {
                Action<byte[]> closed = Closed;
                Closed = null;
                closed?.Invoke(ToArray());
                base.Dispose(disposing);
            }
        }
    }
}
