/*
 * Holds the English user-interface texts as public fields of one object; App keeps one instance in
 * its strbinding field, so the texts live in one place.
 */
namespace GifFrame
{
    public class StringBinding
    {
        public string strLogin = "Log In";
        public string strSignupTitle = "Sign Up";
        public string strLoginFailed2 = "Log in failed: wrong user name or password.";
        public string strUserNameError = "Please enter your user name.";
        public string strUserPasswordError = "Please enter your password.";
        public string strSignupEmail = "Please enter your email.";
        public string strSignupEmailValid = "Please enter a valid email address.";
        public string strSignupSuccess = "You have signed up. Welcome!";
        public string strSignupUserError = "This user name is taken.";
        public string strSignupEmailError = "This email is already signed up.";
        public string strUpload = "Upload";
    }
}
