/*
 * Wraps a Login child window as a sign-up dialog and reports a successful login to subscribers of
 * LoginSuccess. PopupSignupDialog prepares and shows the window; when it closes, the application's
 * login state decides whether the event is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GifFrame;
using System.Windows.Resources;

namespace GifFrame
{
    public class Signup
    {
        public class LoginStateEx : EventArgs
        {
            public bool IsLoginSuccess = false;
        }
        public event EventHandler<LoginStateEx> LoginSuccess;
        Login login = new Login();
        LoginStateEx loginstateex = new LoginStateEx();
        public Signup()
        {
            login.Closed += new EventHandler(login_Closed);
        }
        public void PopupSignupDialog()
        {
            if (!(Application.Current as App).App_LoginState)
            {
                login.HideLogin();
            }
            login.ChangedTitle();
            login.Show();
        }
        void login_Closed(object sender, EventArgs e)
        {
            if ((Application.Current as App).App_LoginState)
            {
                // The login part is restored so that the next popup starts from it; the same
                // LoginStateEx instance is reused for every event.
                login.ShowLogin();                
                // With no subscriber the event is null and the call throws NullReferenceException,
                // which this empty catch swallows, along with any exception thrown by a handler.
                try
                {
                    loginstateex.IsLoginSuccess = true;
                    LoginSuccess(this, loginstateex);
                }
                catch
                { }
            }          
        }
    }
}
