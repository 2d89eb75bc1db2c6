using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroNo.KControls
{
    /// <summary>
    /// K text box. Text set through EditText is the value read from the device: it becomes
    /// OldString and TextWasChanged is cleared. Typing sets TextWasChanged while the text differs
    /// from OldString, marks the text when MarkOnEdit is set, and raises TextChanged.
    /// </summary>
    public class KEdit : UserControl
    {
        public delegate void LeaveHandler(object sender, EventArgs e);
        public delegate void TextChangedHandler(object sender);

        /// <summary>
        /// Raised when the text box loses the focus.
        /// </summary>
        public new event LeaveHandler Leave;

        /// <summary>
        /// Raised when the user changes the text; not when EditText is set.
        /// </summary>
        public new event TextChangedHandler TextChanged;

        protected TextBox textBox;
        private string oldString = "";
        private bool textWasChanged = false;
        private bool controlEnable = true;
        private bool markOnEdit = false;
        private bool numericOnly = false;
        private bool settingText = false;

        public KEdit()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox.Font = new System.Drawing.Font("Arial", 9F);
            this.textBox.Location = new System.Drawing.Point(5, 5);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(118, 14);
            this.textBox.TabIndex = 0;
            this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            this.textBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.textBox.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // KEdit
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.textBox);
            this.Name = "KEdit";
            this.Size = new System.Drawing.Size(128, 23);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// May be set from any thread: a set from another thread is posted to the control's thread.
        /// </summary>
        public virtual string EditText
        {
            get { return textBox.Text; }
            set
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() => EditText = value));
                    return;
                }
                settingText = true;
                textBox.Text = value ?? "";
                settingText = false;
                oldString = textBox.Text;
                textWasChanged = false;
                UpdateMark();
            }
        }

        /// <summary>
        /// The last value set through EditText, which Cancel and the save check compare with.
        /// </summary>
        public virtual string OldString
        {
            get { return oldString; }
            set { oldString = value ?? ""; }
        }

        public bool TextWasChanged
        {
            get { return textWasChanged; }
            set { textWasChanged = value; UpdateMark(); }
        }

        public bool ControlEnable
        {
            get { return controlEnable; }
            set
            {
                controlEnable = value;
                textBox.ReadOnly = !value;
                textBox.TabStop = value;
                textBox.BackColor = value ? Color.White : Color.FromArgb(236, 237, 239);
                this.BackColor = textBox.BackColor;
                Invalidate();
            }
        }

        public void setEnable(bool enable)
        {
            ControlEnable = enable;
        }

        public bool MarkOnEdit
        {
            get { return markOnEdit; }
            set { markOnEdit = value; UpdateMark(); }
        }

        public int MaxLength
        {
            get { return textBox.MaxLength; }
            set { textBox.MaxLength = value; }
        }

        public bool MultiLine
        {
            get { return textBox.Multiline; }
            set { textBox.Multiline = value; }
        }

        /// <summary>
        /// Only digits can be typed.
        /// </summary>
        public bool NumericOnly
        {
            get { return numericOnly; }
            set { numericOnly = value; }
        }

        public int SelectionStart
        {
            get { return textBox.SelectionStart; }
            set { textBox.SelectionStart = value; }
        }

        public HorizontalAlignment TextAligemet
        {
            get { return textBox.TextAlign; }
            set { textBox.TextAlign = value; }
        }

        public Point EditTextLocation
        {
            get { return textBox.Location; }
            set
            {
                textBox.Location = value;
                textBox.Width = this.Width - value.X - 5;
            }
        }

        /// <summary>
        /// A changed value is shown in blue and bold while MarkOnEdit is set.
        /// </summary>
        private void UpdateMark()
        {
            bool mark = markOnEdit && textWasChanged;
            textBox.ForeColor = mark ? Color.Blue : Color.Black;
            if (textBox.Font.Bold != mark)
                textBox.Font = new Font(textBox.Font, mark ? FontStyle.Bold : FontStyle.Regular);
        }

        protected virtual bool IsKeyAllowed(char key)
        {
            return !numericOnly || char.IsDigit(key);
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !IsKeyAllowed(e.KeyChar))
                e.Handled = true;
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (settingText)
                return;
            textWasChanged = textBox.Text != oldString;
            UpdateMark();
            if (TextChanged != null)
                TextChanged(this);
        }

        protected virtual void textBox_Leave(object sender, EventArgs e)
        {
            if (Leave != null)
                Leave(this, e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(KStyle.K_STYLE_BUTTON_SHADOW_LINE))
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
        }
    }
}
