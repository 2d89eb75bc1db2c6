using System.Drawing;
using System.Windows.Forms;

namespace ZalroNo
{
    /// <summary>
    /// A message dialog titled Error, with the error icon when showIcon is set.
    /// </summary>
    public class ErrorDialog : MessageDialog
    {
        public ErrorDialog(string text, bool showIcon)
            : base("Error", text, MessageDialogType.OK, false)
        {
            setText(text, showIcon);
        }

        public void setText(string text, bool showIcon)
        {
            SetMessage(text, showIcon ? SystemIcons.Error : null);
        }

        public static new DialogResult ShowDialog(IWin32Window owner, string text, bool showIcon)
        {
            return ShowAndDispose(new ErrorDialog(text, showIcon), owner);
        }
    }
}
