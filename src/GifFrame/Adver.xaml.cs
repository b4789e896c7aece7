/*
 * Shows an advertisement window that closes itself only after the user has moved the mouse over a
 * covering rectangle and then clicked into the web browser beneath it. Mouse entry collapses the
 * rectangle and sets _bIsMouseEnter. Browser focus then sets _bIsClickAdver and starts a
 * one-second timer whose tick sets DialogResult. OnClosing lets the close go ahead only while
 * _bIsClickAdver is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Browser;
using System.Windows.Threading;

namespace GifFrame
{
    public partial class Adver : ChildWindow
    {
        Rect rect = new Rect(47, 30, 0, 0);
        bool _bIsClickAdver = false;
        bool _bIsMouseEnter = false;
        public bool _bForeverNotClose = false;
        public Adver()
        {
            InitializeComponent();
            _timer.Interval = new TimeSpan(0, 0, 0, 1);
            _timer.Tick += new EventHandler(_timer_Tick);
        }
        DispatcherTimer _timer = new DispatcherTimer();
        void _timer_Tick(object sender, EventArgs args)
        {
            // Stopped first so the tick runs only once; setting DialogResult starts the close,
            // which passes through OnClosing.
            _timer.Stop();
            this.DialogResult = true;
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_bForeverNotClose)
            {
                e.Cancel = true;
            }
            // This check runs last, so whether the close goes ahead depends on _bIsClickAdver
            // alone, whatever the _bForeverNotClose branch set.
            if (!_bIsClickAdver)
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }
        

        private void webBrowser1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            rect.Width = e.NewSize.Width;
            rect.Height = e.NewSize.Height;
        }
        private void webBrowser1_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus counts as a click only after a mouse entry has removed the covering rectangle.
            if (_bIsMouseEnter)
            {
                _bIsClickAdver = true;

                _timer.Start();
            }            
        }

        private void webBrowser1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the browser before the timer fires makes OnClosing cancel the close again.
            _bIsClickAdver = false;
        }

        private void rectangle1_MouseEnter(object sender, MouseEventArgs e)
        {
            // With _bForeverNotClose set, _bIsMouseEnter stays false, so browser focus never
            // starts the closing timer.
            if (_bForeverNotClose)
            {
                return;
            }
            button1.Focus();
            _bIsMouseEnter = true;
            (sender as Rectangle).Visibility = Visibility.Collapsed;            
        }
    }
}
