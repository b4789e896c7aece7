/*
 * Shows the stored user name, turns a chosen photo into three processed images, and hands a chosen
 * GIF to Upload for the stored user. The name and password come from Data.txt in isolated storage,
 * read once at construction and again each time the Signup dialog raises LoginSuccess. An empty
 * name stands for logged out, and the upload button then opens that dialog instead.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using gifenc;

namespace GifFrame
{
    public partial class MainPage : UserControl
    {
        public string strUserName = "";
        public string strPassword = "";
        Signup signup = new Signup();

        public MainPage()
        {
            InitializeComponent();
            ReadUserInfo();
            // Subscribed after the first read, so each later successful log-in re-reads Data.txt
            // and refreshes the label.
            signup.LoginSuccess += new EventHandler<Signup.LoginStateEx>(signup_LoginSuccess);
        }

        // Data.txt holds "UserName:U;Password:;" (the password is not kept)
        private void ReadUserInfo()
        {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("Data.txt"))
                {
                    using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream("Data.txt", FileMode.Open, isf)))
                    {
                        // For "UserName:demo;Password:;" the split gives "UserName:demo",
                        // "Password:" and "", so strUserName becomes "demo" and strPassword "". A
                        // line with no second field, or a field shorter than its prefix, makes
                        // this throw.
                        string[] strValues = reader.ReadLine().Split(';');
                        strUserName = strValues[0].Substring("UserName:".Length);
                        strPassword = strValues[1].Substring("Password:".Length);
                    }
                }
            }
            // When the file is absent the label gets whatever strUserName already holds.
            lblUserName.Content = strUserName;
        }

        void signup_LoginSuccess(object sender, Signup.LoginStateEx e)
        {
            ReadUserInfo();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Adver adver = new Adver();
            adver.Show();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            signup.PopupSignupDialog();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Photos (*.jpg;*.png)|*.jpg;*.jpeg;*.png";
            if (dlg.ShowDialog() == true)
            {
                BitmapImage bitmap = new BitmapImage();
                using (Stream stream = dlg.File.OpenRead())
                {
                    bitmap.SetSource(stream);
                }
                WriteableBitmap wb = new WriteableBitmap(bitmap);
                SampleEffect effect = new SampleEffect();
                effect._strFrameName = "Frame.png";
                effect._strEffectName = "Effect";
                image1.Source = effect.ProcessFrame(wb);
                // The same source bitmap and effect settings feed all three images.
                image2.Source = effect.ProcessFrame(wb);
                image3.Source = effect.ProcessFrame(wb);
            }
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            if (strUserName == "")
            {
                signup.PopupSignupDialog();
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "GIF (*.gif)|*.gif";
            if (dlg.ShowDialog() == true)
            {
                // The opened file stream is passed on unclosed, with Environment.TickCount and the
                // file name without its extension.
                Upload upload = new Upload(Environment.TickCount, dlg.File.OpenRead(), Path.GetFileNameWithoutExtension(dlg.File.Name), strUserName, strPassword);
                upload.Show();
            }
        }
    }
}
