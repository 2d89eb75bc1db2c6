using System;
using System.Linq;

namespace ZalroNo.KControls
{
    /// <summary>
    /// K edit for an IPv4 address. It shows each part with three digits, "192.168.001.039", while
    /// EditText, OldString and getIpValue give the plain form "192.168.1.39". Text that is not an
    /// address is kept as typed, so a check of EditText finds it.
    /// </summary>
    public class KEditIp : KEdit
    {
        public KEditIp()
        {
            this.MaxLength = 15;
            this.Size = new System.Drawing.Size(128, 25);
            this.EditText = "000.000.000.000";
        }

        public override string EditText
        {
            get { return ToPlain(base.EditText); }
            set { base.EditText = ToPadded(value); }
        }

        public override string OldString
        {
            get { return ToPlain(base.OldString); }
            set { base.OldString = ToPadded(value); }
        }

        /// <summary>
        /// The address in the form IPAddress.Parse takes.
        /// </summary>
        public string getIpValue()
        {
            return ToPlain(textBox.Text);
        }

        /// <summary>
        /// The text as it is shown.
        /// </summary>
        public string getText()
        {
            return textBox.Text;
        }

        protected override bool IsKeyAllowed(char key)
        {
            return char.IsDigit(key) || key == '.';
        }

        protected override void textBox_Leave(object sender, EventArgs e)
        {
            string padded = ToPadded(textBox.Text);
            if (padded != textBox.Text)
                textBox.Text = padded;
            base.textBox_Leave(sender, e);
        }

        private static byte[] Parts(string text)
        {
            string[] parts = (text ?? "").Trim().Split('.');
            byte value;
            if (parts.Length != 4 || parts.Any(p => !byte.TryParse(p, out value)))
                return null;
            return parts.Select(p => byte.Parse(p)).ToArray();
        }

        private static string ToPlain(string text)
        {
            byte[] parts = Parts(text);
            return parts == null ? text : string.Join(".", parts.Select(p => p.ToString()));
        }

        private static string ToPadded(string text)
        {
            byte[] parts = Parts(text);
            return parts == null ? text : string.Join(".", parts.Select(p => p.ToString("000")));
        }
    }
}
