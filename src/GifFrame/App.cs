/*
 * At startup, reads a saved log-in flag from the first line of LoginState.txt in isolated storage,
 * loads the logo only when that flag is false or the file is absent, and then shows a new
 * MainPage.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GifFrame
{
    public class App : Application
    {
        public bool App_LoginState = false;
        public StringBinding strbinding = new StringBinding();
        public WriteableBitmap App_Logobitmap;

        public App()
        {
            this.Startup += this.Application_Startup;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("LoginState.txt"))
                {
                    using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream("LoginState.txt", FileMode.Open, isf)))
                    {
                        // Boolean.Parse accepts only "True" or "False" in any case, with
                        // surrounding spaces, and throws on other text or an empty file, before
                        // RootVisual is set.
                        App_LoginState = Boolean.Parse(reader.ReadLine());
                    }
                }
            }
            if (!App_LoginState)
            {
                App_Logobitmap = new FromResourceGetBitmap().getResourceBitmap("Logo.png");
            }
            this.RootVisual = new MainPage();
        }
    }
}
