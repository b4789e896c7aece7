/*
 * End-to-end tests that drive the app as a user would and read back what it shows. Each test
 * starts the App through Host, sends typed commands such as click, type, focus and enter, and
 * reads the rendered control list through Screen. A GalleryService, started once on a local port
 * and set as the default HTTP proxy, receives sign-up, login and upload requests and keeps their
 * results in Users and Galleries, which the tests inspect. Console output, isolated storage and
 * the service are static and shared by all tests, which is why test parallelization is disabled.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GifFrame;
using gifenc;
using Silverlight;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each of the app's tasks is run as a user runs it: the app started in the host, typed commands, the gallery stand-in behind http_proxy.
public class GifFrameTests
{
    /// <summary>
    /// Static, so every test talks to the same service and sees users and galleries added by
    /// earlier tests; that is why tests pick distinct user names.
    /// </summary>
    static readonly GalleryService gallery = new GalleryService();
    static readonly StringWriter output = new StringWriter();
    static readonly StringBinding strings = new StringBinding();

    static GifFrameTests()
    {
        // Port 0 lets the system choose a free port, and app.Urls then reports the address
        // actually bound.
        var app = gallery.Create(new[] { "--urls", "http://127.0.0.1:0" });
        app.StartAsync().Wait();
        // Any HttpClient without its own proxy now sends its requests through the service,
        // whatever host the URL names.
        HttpClient.DefaultProxy = new WebProxy(app.Urls.First());
        // MessageBox and Navigate lines written by the app collect here, and assertions read them
        // from output.
        Console.SetOut(output);
    }

    public GifFrameTests()
    {
        // xUnit builds a new instance for each test, so this runs before each one and removes
        // stored LoginState.txt and Data.txt left by an earlier test.
        using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            foreach (string strFile in isf.GetFileNames())
                isf.DeleteFile(strFile);
        // Cleared so that output.ToString sees only lines written during the current test.
        output.GetStringBuilder().Clear();
    }

    static App Start(bool outOfBrowser = false)
    {
        // The upload test passes true; the other tests start in the default mode.
        Host.Start(typeof(App).Assembly, outOfBrowser);
        return (App)Application.Current;
    }

    static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Host.Do(command);
    }

    // What the host's list shows now.
    static string Screen()
    {
        // The list command prints to the console, so the console is pointed at a private writer
        // for one command and then put back, which keeps list dumps out of output.
        StringWriter list = new StringWriter();
        Console.SetOut(list);
        Host.Do("list");
        Console.SetOut(output);
        return list.ToString();
    }

    static void Shows(string text)
    {
        // Polls until the text appears or the wait ends, then asserts once more so that a timeout
        // fails with the current screen.
        Host.Wait(10, () => Screen().Contains(text));
        Assert.Contains(text, Screen());
    }

    static void Store(string strFile, string text)
    {
        using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
        using (StreamWriter writer = new StreamWriter(isf.CreateFile(strFile)))
            writer.WriteLine(text);
    }

    static void Member(string user, string password)
    {
        // Adds or overwrites the user with a derived email and gives them an empty gallery.
        lock (gallery.Users)
        {
            gallery.Users[user] = (password, user + "@example.org");
            gallery.Galleries[user] = new();
        }
    }

    static void LoggedIn(string user, string password)
    {
        Member(user, password);
        // These are the two files the app reads at start to log a user in without the dialog, as
        // StartRemembersTheStoredUser checks.
        Store("LoginState.txt", "True");
        Store("Data.txt", "UserName:" + user + ";Password:" + password + ";");
    }

    [Fact]
    public void StartWithNobodyStoredShowsLogoAdverAndSignUp()
    {
        App app = Start();
        Assert.False(app.App_LoginState);
        Assert.Equal(new FromResourceGetBitmap().getResourceBitmap("Logo.png").Pixels, app.App_Logobitmap.Pixels);
        Assert.StartsWith("Adver:", Screen());
        Do("click btnUpload");
        Assert.StartsWith("Login: " + strings.strSignupTitle, Screen());
        Assert.Contains("OKButton Button \"OK\" collapsed", Screen());
    }

    [Fact]
    public void StartRemembersTheStoredUser()
    {
        LoggedIn("ann", "pw1");
        App app = Start();
        Assert.True(app.App_LoginState);
        Assert.Null(app.App_Logobitmap);
        Assert.Equal("ann", ((MainPage)app.RootVisual).strUserName);
        Shows("lblUserName Label \"ann\"");
        Do("click btnLogin");
        Assert.StartsWith("Login: " + strings.strLogin, Screen());
    }

    [Fact]
    public void SignUpStoresTheUserAndShowsTheName()
    {
        App app = Start();
        Do("click btnLogin", "type txtUser sam", "type txtPass pw2", "type txtEmail sam@example.org", "click btnSignUp");
        Shows("MessageBoxEx TextBox \"" + strings.strSignupSuccess + "\"");
        Do("up MessageBoxEx");
        Assert.DoesNotContain("Login:", Screen());
        Shows("lblUserName Label \"sam\"");
        Assert.True(app.App_LoginState);
        Assert.Null(app.App_Logobitmap);
        Assert.Equal(("pw2", "sam@example.org"), gallery.Users["sam"]);
        // After sign-up, Data.txt must not contain the password in plain text.
        using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
        using (StreamReader reader = new StreamReader(isf.OpenFile("Data.txt", FileMode.Open)))
            Assert.DoesNotContain("pw2", reader.ReadToEnd());
    }

    [Fact]
    public void LogInClosesTheDialogAndTakesTheLogoAway()
    {
        Member("lee", "pw3");
        Store("LoginState.txt", "True");
        App app = Start();
        // The logo is set by hand so the test can see that logging in clears it.
        app.App_Logobitmap = new FromResourceGetBitmap().getResourceBitmap("Logo.png");
        Do("click btnLogin", "type txtUser lee", "type txtPass pw3", "click OKButton");
        Shows("lblUserName Label \"lee\"");
        Assert.DoesNotContain("Login:", Screen());
        Assert.Null(app.App_Logobitmap);
    }

    [Fact]
    public void SignUpAndLogInRefuseBadInput()
    {
        Member("taken", "pw4");
        Start();
        // Each click comes with one more field filled, so the four clicks yield one message each:
        // missing user name, missing password, missing email, then invalid email.
        Do("click btnLogin", "click btnSignUp", "type txtUser kim", "click btnSignUp", "type txtPass pw5", "click btnSignUp",
            "type txtEmail kim-example.org", "click btnSignUp");
        // The four MessageBox lines must be the whole of output, in this order.
        Assert.Equal(new[] { strings.strUserNameError, strings.strUserPasswordError, strings.strSignupEmail, strings.strSignupEmailValid }
            .Select(s => "MessageBox: " + s), output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.False(gallery.Users.ContainsKey("kim"));
        Do("type txtUser taken", "type txtEmail kim@example.org", "click btnSignUp");
        Shows("MessageBoxEx TextBox \"" + strings.strSignupUserError + "\"");
        Do("type txtUser kim", "type txtEmail taken@example.org", "click btnSignUp");
        Shows("MessageBoxEx TextBox \"" + strings.strSignupEmailError + "\"");
        Do("type txtEmail kim@example.org", "click btnSignUp");
        Shows("MessageBoxEx TextBox \"" + strings.strSignupSuccess + "\"");
        Do("up MessageBoxEx", "click btnLogin", "type txtPass wrong", "click OKButton");
        Shows("MessageBoxEx TextBox \"" + strings.strLoginFailed2 + "\"");
        // After this wait the failure message has gone and the login dialog shows again with the
        // message stack collapsed.
        Host.Wait(5.5);
        Assert.StartsWith("Login: " + strings.strLogin, Screen());
        Assert.Contains("StackMessageBox StackPanel collapsed", Screen());
    }

    [Fact]
    public void UploadSendsTheGifAndOpensTheGalleryLink()
    {
        LoggedIn("ivy", "pw6");
        string strPath = Path.Combine(Path.GetTempPath(), "wave.gif");
        // The cast wraps, so the bytes run 0 to 255 repeatedly; for example, i = 256 gives 0.
        byte[] gif = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(strPath, gif);
        Start(outOfBrowser: true);
        // The path is queued before the click so that the upload picks this file.
        Host.Lines.Add(strPath);
        Do("click btnUpload");
        string strLink = "http://www.gallery-upload.example/social-galleries/index.php/ivy";
        Shows("textBox1 TextBox \"" + strLink + "\"");
        Assert.Contains("progressBar1 ProgressBar 3000 of 3000", Screen());
        var file = Assert.Single(gallery.Galleries["ivy"]);
        // The stored name is at least twelve digits, three letters from a to k, a dash, and the
        // original file name.
        Assert.Matches(new Regex(@"^\d{12,}[a-k]{3}-wave\.gif$"), file.Key);
        Assert.Equal(gif, file.Value);
        Do("click button1");
        Assert.Contains("Navigate: " + strLink + " _blank", output.ToString());
        Assert.StartsWith("Adver:", Screen());
        ((MainPage)Application.Current.RootVisual).strUserName = "nobody";
        Host.Lines.Add(strPath);
        Do("click btnUpload");
        Shows("403");
        Assert.Contains("button1 Button \"\" disabled", Screen());
    }

    [Fact]
    public void OpenPhotoFramesItThreeTimesWithTheLogo()
    {
        string strPath = Path.Combine(Path.GetTempPath(), "photo.png");
        using (SKBitmap photo = new SKBitmap(100, 80))
        {
            photo.Erase(new SKColor(30, 120, 250));
            File.WriteAllBytes(strPath, photo.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        Start();
        Host.Lines.Add(strPath);
        Do("click btnOpen");
        MainPage page = (MainPage)Application.Current.RootVisual;
        for (int i = 1; i <= 3; i++)
        {
            // Pixels are row-major, so index y * 100 + x reads the 100-pixel-wide frame.
            int[] frame = ((WriteableBitmap)((Image)page.FindName("image" + i)).Source).Pixels;
            // The centre pixel (50, 40) keeps the photo colour (30, 120, 250) as ARGB, while pixel
            // (5, 5) takes Effect[i] and the corner (99, 79) takes the logo.
            Assert.Equal(unchecked((int)0xFF1E78FA), frame[40 * 100 + 50]);
            Assert.Equal(new FromResourceGetBitmap().getResourceBitmap("Effect[" + i + "].jpg").Pixels[0], frame[5 * 100 + 5]);
            Assert.Equal(unchecked((int)0xFF202020), frame[79 * 100 + 99]);
        }
        SampleEffect effect = new SampleEffect { _strFrameName = "Frame.png", _strEffectName = "Effect" };
        WriteableBitmap wb = new WriteableBitmap(8, 6);
        // Three calls use effects 1 to 3, so the fourth returning Effect[1] shows the effects
        // repeat in a cycle of three.
        for (int i = 1; i <= 3; i++)
            effect.ProcessFrame(wb);
        Assert.Equal(new FromResourceGetBitmap().getResourceBitmap("Effect[1].jpg").Pixels[0], effect.ProcessFrame(wb).Pixels[0]);
    }

    [Fact]
    public void MergerLogoSitsBottomRightAndShrinksToANarrowFrame()
    {
        Start();
        int[] wide = new BaseEffect().MergerLogo(new WriteableBitmap(100, 50)).Pixels;
        // In the 100x50 frame the logo's top-left corner is (60, 38): the pixel to its left and
        // the one above are still 0.
        Assert.Equal(unchecked((int)0xFF202020), wide[38 * 100 + 60]);
        Assert.Equal(0, wide[38 * 100 + 59]);
        Assert.Equal(0, wide[37 * 100 + 60]);
        int[] narrow = new BaseEffect().MergerLogo(new WriteableBitmap(20, 50)).Pixels;
        // In the 20-wide frame the logo starts at column 0 of row 44, and (19, 43) just above it
        // stays 0.
        Assert.Equal(unchecked((int)0xFF202020), narrow[44 * 20]);
        Assert.Equal(0, narrow[43 * 20 + 19]);
    }

    [Fact]
    public void AdverClosesOnlyAfterTheMouseEnteredAndTheAdGotFocus()
    {
        Start();
        // Close requests before the mouse has entered the ad, or with focus alone, leave the
        // advert open.
        Do("close", "focus webBrowser1", "close");
        Host.Wait(1.5);
        Assert.StartsWith("Adver:", Screen());
        Do("enter rectangle1", "focus webBrowser1");
        Assert.StartsWith("Adver:", Screen());
        // Only once both the enter and the focus have happened does the advert give way to
        // MainPage after the wait.
        Host.Wait(1.5);
        Assert.StartsWith("MainPage:", Screen());
    }
}
