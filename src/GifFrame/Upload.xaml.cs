/*
 * Uploads an image stream to a gallery server under a generated file name and shows a simulated
 * progress bar while it runs. When the window loads, it builds the name, opens an asynchronous
 * write with WebClient and starts a timer that advances the bar on its own schedule. The data is
 * copied once the write stream opens, and closing that stream ends the upload. The result handler
 * then fills the bar, shows either the error message or the user's gallery address, and enables
 * the button that opens that address.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Net;
using System.Windows.Browser;
using System.Windows.Threading;


namespace GifFrame
{
    public partial class Upload : ChildWindow
    {
        private string _strFileName = "";
        private string _strFinalName = "";
        private double _ProBarCurValue;
        private DispatcherTimer _Progressbartimer = new DispatcherTimer();            
        public string _strUserName = "";
        public string _strPassword = "";
        /// <summary>
        /// irand seeds the generator used for the letters of the file name; strFileName becomes a
        /// suffix appended to the generated name, not the full upload name.
        /// </summary>
        public Upload(int irand,Stream stream,string strFileName,string strUserName,string strPassword)
        {            
            InitializeComponent();
            this.Title = (Application.Current as App).strbinding.strUpload;
            _Progressbartimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            _Progressbartimer.Tick += new EventHandler(_Progressbartimer_Tick);
            rand = new Random(irand);
            _streamData = stream;          
            _strFinalName = strFileName;
            _strUserName = strUserName;
            _strPassword = strPassword;
        }
        /// <summary>
        /// Progress is estimated, not measured: every 300 ms the bar gains 1024, slowing to 256
        /// within the last 35840 of the stream length, and stops at the maximum. For a 100000-byte
        /// stream it steps by 1024 until it passes 64160 (after 63 ticks, at 64512), then steps by
        /// 256.
        /// </summary>
        void _Progressbartimer_Tick(object sender, EventArgs args)
        {
            if (_ProBarCurValue >= this.progressBar1.Maximum)
            {
                _Progressbartimer.Stop();
                return;
            }
            if (_ProBarCurValue > (this.progressBar1.Maximum - 35840))
            {
                _ProBarCurValue += 256;
            }
            else
            {
                _ProBarCurValue += 1024;
            }
            this.progressBar1.Value = _ProBarCurValue;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            this.stackPanel1.Visibility = Visibility.Collapsed;
            SetRandName();
            // Maximum is set after the upload starts but within the same call, so it is in place
            // before the first timer tick can run on the dispatcher.
            UploadFile(_strFileName, _streamData);
            this.progressBar1.Maximum = _streamData.Length;
            _ProBarCurValue = 0;
            this.progressBar1.Value = _ProBarCurValue;
        }
        Random rand;
        Stream _streamData;
        private void UploadFile(string fileName, Stream data)
        {
            // The user name is escaped into the path and the generated file name into the query
            // string.
            UriBuilder ubFileUpload = new UriBuilder("http://www.gallery-upload.example/social-galleries/index.php/uploader/"+ Uri.EscapeDataString(_strUserName) + "/?");
            ubFileUpload.Query = string.Format("filename={0}", Uri.EscapeDataString(fileName));            
            WebClient wcUpload = new WebClient();
            wcUpload.OpenWriteCompleted += (sender, e) =>
            {
                // The whole input is copied before the request stream is closed, and closing it
                // raises WriteStreamClosed. The input stream is closed whether or not opening
                // succeeded.
                if (e.Error == null)
                {
                    PushData(data, e.Result);
                    e.Result.Close();
                }
                data.Close();
            }; wcUpload.WriteStreamClosed += new WriteStreamClosedEventHandler(wcUpload_WriteStreamClosed);
            wcUpload.OpenWriteAsync(ubFileUpload.Uri);
            _Progressbartimer.Start();     
        }
        void wcUpload_WriteStreamClosed(object sender, WriteStreamClosedEventArgs args)
        {
            (sender as WebClient).CancelAsync();
            this.stackPanel1.Visibility = Visibility.Visible;
            // On failure the timer stops where it is, and the text box shows the error instead of
            // a link; button1 is not enabled on this path.
            if (args.Error != null)
            {
                _Progressbartimer.Stop();
                textBox1.Text = args.Error.Message;
                return;
            }
            _ProBarCurValue = this.progressBar1.Maximum;
            this.progressBar1.Value = _ProBarCurValue;
            // The displayed link is the user's gallery page, not the uploaded file.
            string strResult = "http://www.gallery-upload.example/social-galleries/index.php/" + Uri.EscapeDataString(_strUserName);
            textBox1.Text = strResult;
            button1.IsEnabled = true;
        }
        private void PushData(Stream input, Stream output)
        {
            // The buffer holds the whole input length, so one Read usually returns everything. The
            // loop still repeats until Read returns 0, and an empty stream writes nothing.
            byte[] buffer = new byte[input.Length];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
        private void SetRandName()
        {
            _strFileName = "";
            int ims = DateTime.Now.Millisecond;
            int iss = DateTime.Now.Second;
            int imm = DateTime.Now.Minute;
            int ihh = DateTime.Now.Hour;
            int imon = DateTime.Now.Month;
            int iy = DateTime.Now.Year;
            int id = DateTime.Now.Day;

            // The fields are joined without zero padding, so their digit counts vary from one call
            // to the next.
            _strFileName = iy.ToString() + imon.ToString() + id.ToString() + ihh.ToString() + imm.ToString() + iss.ToString() + ims.ToString();
            // Next(1, 10) returns 1 through 9, so each call appends one of the first nine letters
            // in AppendLetter.
            AppendLetter(rand.Next(1, 10));
            AppendLetter(rand.Next(1, 10));
            AppendLetter(rand.Next(1, 10));
            // A non-empty suffix gives digits, three letters, a hyphen, the suffix and .gif;
            // otherwise the name is just the digits, the letters and .gif.
            if (_strFinalName.Length > 0)
            {
                _strFileName = _strFileName + "-" + _strFinalName + ".gif";
            }
            else
            {
                _strFileName +=".gif";
            }
        }
        private void AppendLetter(int iIndex)
        {
            switch (iIndex)
            {
                case 1:
                    {
                        _strFileName += "a";
                        break;
                    }
                case 2:
                    {
                        _strFileName += "c";
                        break;
                    }
                case 3:
                    {
                        _strFileName += "d";
                        break;
                    }
                case 4:
                    {
                        _strFileName += "e";
                        break;
                    }
                case 5:
                    {
                        _strFileName += "f";
                        break;
                    }
                case 6:
                    {
                        _strFileName += "g";
                        break;
                    }
                case 7:
                    {
                        _strFileName += "h";
                        break;
                    }
                case 8:
                    {
                        _strFileName += "i";
                        break;
                    }
                case 9:
                    {
                        _strFileName += "j";
                        break;
                    }
                case 10:
                    {
                        _strFileName += "k";
                        break;
                    }
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // HtmlPage.Window is used only when running in the browser; out of browser, a
            // MyHyperlinkButton with target _blank is triggered through ClickMe.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                MyHyperlinkButton NewHyperlinkButton = new MyHyperlinkButton();
                NewHyperlinkButton.NavigateUri = new Uri(textBox1.Text);
                NewHyperlinkButton.TargetName = "_blank";
                NewHyperlinkButton.ClickMe();

            }
            else
            {
                HtmlPage.Window.Navigate(new Uri(textBox1.Text), "_blank");
            }
            this.DialogResult = true;
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }
    }
}
