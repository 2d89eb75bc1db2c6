/*
 * Asks for a user name and password and passes them to the connection's logIn. The dialog closes
 * with OK only when that call succeeds and, if onlyAdmin is set, the protocol's loginType is also
 * LOGIN_NORMAL. Any other result shows an error line, clears the password and keeps the dialog
 * open for another try. Enter and Escape are sent to the same handlers as the two buttons.
 */
using System;
using System.Windows.Forms;
using KComm.Connections;
using KComm.Protocols;
using ZalroNo;
using ZalroNo.KControls;

namespace KCommDialogs
{
    /// <summary>
    /// Logs in to a secured device through the connection. OK closes the dialog once the device
    /// accepts the login; with onlyAdmin only the admin login is taken. Cancel leaves the device
    /// logged out.
    /// </summary>
    public class LogInDialog : KDialog
    {
        private Label lblUser;
        private Label lblPassword;
        private KEdit edUser;
        private TextBox tbPassword;
        private Label lblError;
        private KButton btnOk;
        private KButton btnCancel;
        private Connection connection;

        /// <summary>
        /// When set, the user is admin and cannot be changed.
        /// </summary>
        public bool onlyAdmin = false;

        public LogInDialog(Connection connection)
        {
            this.connection = connection;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblUser = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.edUser = new ZalroNo.KControls.KEdit();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lblError = new System.Windows.Forms.Label();
            this.btnOk = new ZalroNo.KControls.KButton();
            this.btnCancel = new ZalroNo.KControls.KButton();
            this.SuspendLayout();
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.BackColor = System.Drawing.Color.White;
            this.lblUser.Font = new System.Drawing.Font("Arial", 9F);
            this.lblUser.Location = new System.Drawing.Point(20, 52);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(35, 15);
            this.lblUser.TabIndex = 0;
            this.lblUser.Text = "User:";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.BackColor = System.Drawing.Color.White;
            this.lblPassword.Font = new System.Drawing.Font("Arial", 9F);
            this.lblPassword.Location = new System.Drawing.Point(20, 86);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(64, 15);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Password:";
            // 
            // edUser
            // 
            this.edUser.EditText = "admin";
            this.edUser.Location = new System.Drawing.Point(100, 48);
            this.edUser.Name = "edUser";
            this.edUser.Size = new System.Drawing.Size(180, 23);
            this.edUser.TabIndex = 1;
            // 
            // tbPassword
            // 
            this.tbPassword.Font = new System.Drawing.Font("Arial", 9F);
            this.tbPassword.Location = new System.Drawing.Point(100, 82);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(180, 21);
            this.tbPassword.TabIndex = 3;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.BackColor = System.Drawing.Color.White;
            this.lblError.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.lblError.ForeColor = System.Drawing.Color.Brown;
            this.lblError.Location = new System.Drawing.Point(20, 114);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(0, 15);
            this.lblError.TabIndex = 4;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.White;
            this.btnOk.ButtonText = "OK";
            this.btnOk.Location = new System.Drawing.Point(122, 142);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 5;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.ButtonText = "Cancel";
            this.btnCancel.Location = new System.Drawing.Point(205, 142);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // LogInDialog
            // 
            this.ClientSize = new System.Drawing.Size(300, 180);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.edUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Name = "LogInDialog";
            this.ShowClose = false;
            this.Text = "Log In";
            this.Load += new System.EventHandler(this.LogInDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void LogInDialog_Load(object sender, EventArgs e)
        {
            // onlyAdmin is read here and again on OK, so it has to be set before the dialog is
            // shown; when set, the user field is reset to admin and locked.
            if (onlyAdmin)
            {
                edUser.EditText = "admin";
                edUser.ControlEnable = false;
            }
            tbPassword.Focus();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Only the user name is trimmed; the password goes to logIn exactly as typed, and
            // logIn is called before the loginType test is made.
            if (connection.logIn(edUser.EditText.Trim(), tbPassword.Text)
                && (!onlyAdmin || connection.protocol.loginType == Protocol.LOGIN.LOGIN_NORMAL))
            {
                this.DialogResult = DialogResult.OK;
                return;
            }
            lblError.Text = "Wrong user name or password.";
            tbPassword.Text = "";
            tbPassword.Focus();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter)
            {
                // Returning true marks the key as handled, so Enter runs the same login check as
                // OK and does not reach the focused control.
                btnOk_Click(this, EventArgs.Empty);
                return true;
            }
            if (keyData == Keys.Escape)
            {
                btnCancel_Click(this, EventArgs.Empty);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
