/*
 * A child window that either logs a user in or signs them up against a remote gallery service,
 * sending the credentials as escaped query-string values in an asynchronous GET request. When
 * login succeeds, the user name is saved to isolated storage, a "True" login state is written, and
 * the window closes with a true result. When sign-up succeeds, the same user data is saved, but
 * the window stays open and shows a success message. Messages appear in an in-window panel that a
 * 5-second timer or a click dismisses, and that dismissal also closes the window after a
 * successful sign-up. The first click on the sign-up button only switches the form into sign-up
 * mode; the second click submits.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Threading;

namespace GifFrame
{
    public partial class Login : ChildWindow
    {
        /// <summary>
        /// Only a successful sign-up sets this to true. The OK and sign-up clicks reset it to
        /// false. timer_Tick and the message-panel click read it to decide whether dismissing the
        /// message also closes the dialog with a true result.
        /// </summary>
        private bool _bIsLoginSuccess;
        IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Auto-hides the message panel. Each code path that shows a message starts it, and the
        /// tick or a click on the panel stops it.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        EventArgs e2 = new EventArgs();
        public event EventHandler<EventArgs> MessageBoxChange;

        public Login()
        {
            InitializeComponent();
            // The arguments are days, hours, minutes and seconds, so the interval is 0 days, 0
            // hours, 0 minutes and 5 seconds.
            timer.Interval = new TimeSpan(0,0,0,5);
            timer.Tick += new EventHandler(timer_Tick);
            ChangedTitle();
        }
        /// <summary>
        /// Shows the login caption when App_LoginState is true, otherwise the sign-up caption. The
        /// window sets this once at construction, so call it again if the state changes while the
        /// window exists.
        /// </summary>
        public void ChangedTitle()
        {
            if ((System.Windows.Application.Current as App).App_LoginState)
            {
                this.Title = (System.Windows.Application.Current as App).strbinding.strLogin;
            }
            else
            {
                this.Title = (System.Windows.Application.Current as App).strbinding.strSignupTitle;
            }
        }

         
        public String strValue = "";

        /// <summary>
        /// Uri.EscapeDataString keeps special characters from splitting the query; for example
        /// "a&amp;b" becomes "a%26b". The method returns at once, and webClient_OpenReadCompleted
        /// handles the reply.
        /// </summary>
        public void Connect(string strUserName, string strUserPassword)
        {             
            string strQuery =
                   string.Format(@"?username={0}&password={1}", Uri.EscapeDataString(strUserName), Uri.EscapeDataString(strUserPassword));

            string strURI = "http://www.gallery-service.example/social-galleries/index.php/login2/" + strQuery;

            WebClient wClient = new WebClient();
            wClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            wClient.OpenReadAsync(new Uri(strURI, UriKind.Absolute));

             
        }

        /// <summary>
        /// Login succeeds only when the whole body equals "success" exactly, which is
        /// case-sensitive and allows no surrounding whitespace. Any other body, or a transport
        /// error, shows the same failure text and leaves the dialog open.
        /// </summary>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader reader = new StreamReader(e.Result);
                string result = reader.ReadToEnd();
                reader.Close();
                if (result == "success")
                {
                    WriterUserInfo();
                    // Setting DialogResult closes the child window, so the user data must be
                    // written before this line.
                    this.DialogResult = true;                    
                }
                else
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (System.Windows.Application.Current as App).strbinding.strLoginFailed2;
                    timer.Start();
                }
            }
            else
            {
                StackMessageBox.Visibility = Visibility.Visible;
                MessageBoxEx.Text = (System.Windows.Application.Current as App).strbinding.strLoginFailed2;
                timer.Start();
            }
        }

        /// <summary>
        /// FileMode.Create truncates Data.txt, so the file ends up holding one line of the form
        /// "UserName:&lt;name&gt;;Password:;" with an empty password part. The method also copies
        /// the name into MainPage.strUserName, which requires RootVisual to be a MainPage or the
        /// cast throws. Both the login and sign-up success paths call it.
        /// </summary>
        private void WriterUserInfo()
        {
            string UserName = this.txtUser.Text;

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("Data.txt", FileMode.Create, isf))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        MainPage mainview = (MainPage)System.Windows.Application.Current.RootVisual;
                        mainview.strUserName = UserName;
                        writer.WriteLine("UserName:" + UserName + ";Password:;");
                        writer.Close();
                        isf.Dispose();
                    }
                }
            }
            (System.Windows.Application.Current as App).App_Logobitmap = null;
            WriteLoginState(true);
        }

        /// <summary>
        /// Replaces LoginState.txt with a single line, either "True" or "False", taken from
        /// bool.ToString.
        /// </summary>
        private void WriteLoginState(Boolean bValue)
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("LoginState.txt", FileMode.Create, isf))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        writer.WriteLine(bValue.ToString());
                        writer.Close();
                        isf.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Checks the user name first, then the password, and stops at the first empty one. Only
        /// exact empty strings are rejected, so whitespace-only input is sent to the service.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _bIsLoginSuccess = false;
            if (this.txtUser.Text == "")
            {
                MessageBox.Show((System.Windows.Application.Current as App).strbinding.strUserNameError);
                return;
            }

            if (this.txtPass.Password == "")
            {
                MessageBox.Show((System.Windows.Application.Current as App).strbinding.strUserPasswordError);
                return;
            }          
            Connect(this.txtUser.Text, this.txtPass.Password);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false; 
        }

        /// <summary>
        /// Switches the form to sign-up mode by hiding OK and showing the email box and its label.
        /// ShowLogin does the reverse.
        /// </summary>
        public void HideLogin()
        {
            this.OKButton.Visibility = Visibility.Collapsed;
            this.txtEmail.Visibility = Visibility.Visible;
            this.label3.Visibility = Visibility.Visible;
        }

        public void ShowLogin()
        {
            this.OKButton.Visibility = Visibility.Visible;
            this.txtEmail.Visibility = Visibility.Collapsed;
            this.label3.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs the same emptiness checks as the OK button, then requires a non-empty email
        /// containing an '@' anywhere. For example, "a@" passes and "abc" fails. Only then does it
        /// send the sign-up request.
        /// </summary>
        private void ReadSignUp()
        {
            if (this.txtUser.Text == "")
            {
                MessageBox.Show((System.Windows.Application.Current as App).strbinding.strUserNameError);
                return;
            }

            if (this.txtPass.Password == "")
            {
                MessageBox.Show((System.Windows.Application.Current as App).strbinding.strUserPasswordError);
                return;
            }

            if (this.txtEmail.Text == "")
            {
                MessageBox.Show((System.Windows.Application.Current as App).strbinding.strSignupEmail);
                return;
            }

            string strName = this.txtUser.Text;
            string strPassword = this.txtPass.Password;
            string strEmailName = this.txtEmail.Text;

            int nIndex = strEmailName.IndexOfAny(new char[] { '@' });
            // IndexOfAny returns -1 when none of the given characters, here only '@', occurs in
            // the string.
            if (nIndex == -1)
            {
                MessageBox.Show((System.Windows.Application.Current as App).strbinding.strSignupEmailValid);
                return;
            }
            
            string strURI = "http://gallery-service.example/social-galleries/index.php/signup2?username=" + Uri.EscapeDataString(strName) + "&password=" + Uri.EscapeDataString(strPassword) + "&email=" + Uri.EscapeDataString(strEmailName);
            
            WebClient wcSignUp = new WebClient();
            wcSignUp.OpenReadAsync(new Uri(strURI, UriKind.RelativeOrAbsolute));
            wcSignUp.OpenReadCompleted += new OpenReadCompletedEventHandler(webSignUp_OpenReadCompleted);
        }

        /// <summary>
        /// Three bodies are recognized: "success", "usererror" and "emailerror". Any other body, or
        /// a request error, shows no message and leaves the form as it is.
        /// </summary>
        void webSignUp_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader reader = new StreamReader(e.Result);
                string result = reader.ReadToEnd();
                reader.Close();
                if (result == "success")
                {
                    WriterUserInfo();
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (System.Windows.Application.Current as App).strbinding.strSignupSuccess;
                    timer.Start();

                    // With this flag set, the success message's dismissal, whether by timer or
                    // click, closes the dialog with a true result.
                    _bIsLoginSuccess = true;
                    (System.Windows.Application.Current as App).App_LoginState = true;
                     (System.Windows.Application.Current as App).App_Logobitmap = null; 
                    txtEmail.Text = "";
                }
                else if (result == "usererror")
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (System.Windows.Application.Current as App).strbinding.strSignupUserError;
                    timer.Start();
                }
                else if (result == "emailerror")
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (System.Windows.Application.Current as App).strbinding.strSignupEmailError;
                    timer.Start();
                }
            }
        }

        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            _bIsLoginSuccess = false;
            // While OK is visible the form is in login mode, so this click only reveals the email
            // field. The next click, with OK hidden, submits the sign-up.
            if (this.OKButton.Visibility == Visibility.Visible)
            {
                HideLogin();
                return;
            }
            ReadSignUp();
        }

        /// <summary>
        /// Lets the user dismiss the message before the timer fires. It stops the timer so a later
        /// tick does not repeat the close.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            timer.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            this.MessageBoxEx.Text = "";
            if (_bIsLoginSuccess)
            {
                this.DialogResult = true;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer makes it fire once per message shown.
            timer.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            this.MessageBoxEx.Text = "";
            if (_bIsLoginSuccess)
            {
                this.DialogResult = true;
            }
        }
    }
}
