/*
 * Builds a modal message box from a title, a text, an optional icon and one or two buttons. The
 * constructor sets the title and decides whether Cancel shows, then calls SetMessage. SetMessage
 * places the icon, wraps the text and sets the dialog's height to fit it. Subclasses can call
 * SetMessage again to change the text or icon. The static ShowDialog overloads create a dialog,
 * show it modally and dispose it through ShowAndDispose. Enter always answers OK; Escape answers
 * Cancel only when Cancel is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalroNo.KControls;

namespace ZalroNo
{
    public enum MessageDialogType
    {
        OK,
        OKCancel
    };

    /// <summary>
    /// K message box: a title, a text that sets the dialog's height, an optional icon, and OK or
    /// OK and Cancel.
    /// </summary>
    public class MessageDialog : KDialog
    {
        protected PictureBox pbIcon;
        protected Label lblText;
        private KButton btnOk;
        private KButton btnCancel;
        private bool hasCancel;

        public MessageDialog(string title, string text, MessageDialogType type, bool showIcon)
        {
            InitializeComponent();
            this.Text = title;
            // Without Cancel, OK moves into Cancel's place at (261, 112), so a single button sits
            // at the right edge.
            hasCancel = type == MessageDialogType.OKCancel;
            btnCancel.Visible = hasCancel;
            if (!hasCancel)
                btnOk.Location = btnCancel.Location;
            SetMessage(text, showIcon ? SystemIcons.Warning : null);
        }

        protected void SetMessage(string text, Icon messageIcon)
        {
            pbIcon.Visible = messageIcon != null;
            pbIcon.Image = messageIcon == null ? null : messageIcon.ToBitmap();
            // With an icon the text starts 12 px to the right of it, at x = 64; without one it
            // starts where the icon would be, at x = 20.
            lblText.Left = messageIcon == null ? pbIcon.Left : pbIcon.Right + 12;
            lblText.Text = text;
            // The wrapped height is measured for the width left after a 20 px right margin, and
            // then the label gets that full width. Example with an icon on the 350 px wide dialog:
            // width = 350 - 64 - 20 = 266. A text that wraps to 60 px ends at 50 + 60 = 110, so
            // the height becomes max(150, 166) = 166, and the bottom-anchored buttons move down
            // with it.
            lblText.Size = TextRenderer.MeasureText(text, lblText.Font, new Size(this.ClientSize.Width - lblText.Left - 20, 0), TextFormatFlags.WordBreak);
            lblText.Width = this.ClientSize.Width - lblText.Left - 20;
            this.ClientSize = new Size(this.ClientSize.Width, Math.Max(150, lblText.Bottom + 56));
        }

        private void InitializeComponent()
        {
            this.pbIcon = new System.Windows.Forms.PictureBox();
            this.lblText = new System.Windows.Forms.Label();
            this.btnOk = new ZalroNo.KControls.KButton();
            this.btnCancel = new ZalroNo.KControls.KButton();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // pbIcon
            // 
            this.pbIcon.BackColor = System.Drawing.Color.White;
            this.pbIcon.Location = new System.Drawing.Point(20, 48);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(32, 32);
            this.pbIcon.TabIndex = 0;
            this.pbIcon.TabStop = false;
            // 
            // lblText
            // 
            this.lblText.BackColor = System.Drawing.Color.White;
            this.lblText.Font = new System.Drawing.Font("Arial", 9F);
            this.lblText.Location = new System.Drawing.Point(64, 50);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(0, 15);
            this.lblText.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.White;
            this.btnOk.ButtonText = "OK";
            this.btnOk.Location = new System.Drawing.Point(178, 112);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.ButtonText = "Cancel";
            this.btnCancel.Location = new System.Drawing.Point(261, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // MessageDialog
            // 
            this.ClientSize = new System.Drawing.Size(350, 150);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Name = "MessageDialog";
            this.Text = "Message";
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter)
            {
                this.DialogResult = DialogResult.OK;
                return true;
            }
            if (keyData == Keys.Escape)
            {
                // A one-button dialog answers OK to both Enter and Escape.
                this.DialogResult = hasCancel ? DialogResult.Cancel : DialogResult.OK;
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public static DialogResult ShowDialog(string text, bool showIcon)
        {
            return ShowDialog(null, "Message", text, MessageDialogType.OK, showIcon);
        }

        public static DialogResult ShowDialog(IWin32Window owner, string text, bool showIcon)
        {
            return ShowDialog(owner, "Message", text, MessageDialogType.OK, showIcon);
        }

        public static DialogResult ShowDialog(IWin32Window owner, string title, string text, MessageDialogType type, bool showIcon)
        {
            return ShowAndDispose(new MessageDialog(title, text, type, showIcon), owner);
        }

        /// <summary>
        /// Shows a dialog over owner, or over the active window when there is none, then frees it.
        /// </summary>
        protected static DialogResult ShowAndDispose(MessageDialog dialog, IWin32Window owner)
        {
            using (dialog)
            {
                // The using block disposes the dialog as soon as ShowDialog returns or throws, so
                // only the returned result outlives the call.
                return owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            }
        }
    }
}
