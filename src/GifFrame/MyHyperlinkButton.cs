/*
 * Lets other code raise this hyperlink button's click as a user's click would.
 */
using System.Windows.Controls;

namespace GifFrame
{
    public class MyHyperlinkButton : HyperlinkButton
    {
        public void ClickMe()
        {
            base.OnClick();
        }
    }
}
