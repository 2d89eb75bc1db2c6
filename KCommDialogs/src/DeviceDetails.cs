/*
 * Shows a dialog that reads groups of details from a device connection and lays them out as rows
 * the user can edit, then sends any change back through the same connection. The caller sets the
 * connection, the group ids and the edit flag before the dialog loads. Load starts a one-shot
 * timer. Its tick fetches each group's details, builds the tables in PresentDeatils and ends the
 * sand clock. Each row keeps its DeviceDetail in the Tag of its controls. The Set Value, DHCP
 * checkbox and text-change handlers read the detail back from there, and sendToDevice writes the
 * new value and reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using KComm.Connections;
using KComm.Protocols;
using ZalroNo;
using ZalroNo.KControls;

namespace KCommDialogs
{
    public class DeviceDetails : KDialog
    {
        private TableLayoutPanel tableDetails;
        private KButton closeButton;
        /// <summary>
        /// Null until SetConnection is called. The tick returns without fetching anything while it
        /// is null, and sendToDevice calls it without checking.
        /// </summary>
        private Connection connect = null;
        /// <summary>
        /// Group ids in display order; the title of table j comes from groupIds[j] and its rows
        /// from generalDetails[j].
        /// </summary>
        private List<string> groupIds = new List<string>();
        /// <summary>
        /// One detail list per group id, appended during the tick in the same order as groupIds.
        /// </summary>
        private List<List<DeviceDetail>> generalDetails = new List<List<DeviceDetail>>();
        /// <summary>
        /// A value control is enabled, and its Set Value button shown, only when both this flag and
        /// the detail's own Editable flag are true.
        /// </summary>
        private bool enableEdit = false;
        /// <summary>
        /// Works as a one-shot: it is started on Load and stopped on its first tick.
        /// </summary>
        private Timer timer1;
        private IContainer components = null;

        public DeviceDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the dialog loads, because the flag is read only while the rows are
        /// built.
        /// </summary>
        public void SetEditable(bool edit)
        {
            enableEdit = edit;
        }

        public void SetConnection(Connection conn)
        {
            connect = conn;
        }

        /// <summary>
        /// Copies the ids instead of keeping the caller's list, so later changes to that list do
        /// not reach the dialog. An empty list falls back to the single group "Unit Info" when the
        /// tick runs.
        /// </summary>
        public void SetGroupIdsToPresent(List<string> ids)
        {
            groupIds.Clear();
            foreach (var id in ids)
            {
                groupIds.Add(id);
            }
        }

        private void DeviceDetails_Load(object sender, EventArgs e)
        {
            // Starting the timer here puts off the fetch until after Load has returned, with the
            // sand clock already running.
            timer1.Start();
            InitSandClock();
            BeginSandClock(100);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped first so the fetch and the table build happen only once.
            timer1.Stop();
            if (connect == null)
                return;

            if (groupIds.Count == 0)
                groupIds.Add("Unit Info");

            foreach (var groupid in groupIds)
            {
                List<DeviceDetail> general = new List<DeviceDetail>();
                // Each call fills a new list for one group. The list is stored even when empty,
                // which keeps its index aligned with groupIds.
                connect.retrieveDeviceDetailsByGroupID(ref general, groupid);
                generalDetails.Add(general);
            }
            PresentDeatils();
            EndSandClock();
        }

        private void PresentDeatils()
        {
            // prepare table

            tableDetails.Visible = false;
            // The table stays hidden and fixed in size while its contents are rebuilt, and is
            // shown again at the end.
            tableDetails.AutoSize = false;
            tableDetails.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            tableDetails.Controls.Clear();

            tableDetails.RowCount = 0;
            tableDetails.ColumnCount = 1;

            tableDetails.RowStyles.Clear();
            tableDetails.ColumnStyles.Clear();

            tableDetails.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // tableMaster stacks one group table per row inside the single cell of tableDetails.
            TableLayoutPanel tableMaster = new TableLayoutPanel();
            tableMaster.AutoSize = false;
            tableMaster.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableMaster.RowCount = 0;
            tableMaster.RowStyles.Clear();
            tableMaster.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableMaster.ColumnCount = 1;
            tableMaster.ColumnStyles.Clear();
            tableMaster.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableMaster.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            tableMaster.BackColor = Color.White;



            for (int j = 0; j < generalDetails.Count; j++)
            {
                // Set per group, so a DHCP row that reads on disables the text fields of its own
                // group only.
                bool isDhcpOn = false;
                TableLayoutPanel groupTable = new TableLayoutPanel();
                groupTable.AutoSize = false;
                groupTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                groupTable.RowCount = 0;
                // Each detail row has three columns: property name, value control and Set Value
                // button.
                groupTable.ColumnCount = 3;
                groupTable.RowStyles.Clear();
                groupTable.ColumnStyles.Clear();
                groupTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                {
                    // RowCount is raised before each Add. The title therefore goes in row 1 and
                    // the headers in row 2, and after two more increments the first detail goes in
                    // row 4.
                    groupTable.RowCount++;
                    groupTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                    Label groupLable = new Label();
                    groupLable.Text = groupIds[j];
                    groupLable.AutoSize = false;
                    groupLable.Height = 19;
                    groupLable.Width = 430;
                    groupLable.TextAlign = ContentAlignment.MiddleLeft;
                    groupLable.Anchor = AnchorStyles.Left;
                    groupLable.Font = new Font(groupLable.Font.FontFamily, 12, FontStyle.Bold);
                    groupLable.Margin = new Padding(3, 9, 3, 9);
                    // The title spans all three columns of the group.
                    groupTable.SetColumnSpan(groupLable, 3);
                    groupTable.Controls.Add(groupLable, 0, groupTable.RowCount);
                }

                // add headers
                groupTable.RowCount++;

                Label propertLable = new Label();
                propertLable.AutoSize = true;
                propertLable.Text = "Property";
                propertLable.Height = 33;
                propertLable.TextAlign = ContentAlignment.MiddleCenter;
                propertLable.Anchor = AnchorStyles.Left;
                propertLable.ForeColor = Color.DarkGray;
                propertLable.Font = new Font(propertLable.Font.FontFamily, 10, FontStyle.Bold | FontStyle.Underline);
                groupTable.Controls.Add(propertLable, 0, groupTable.RowCount);

                propertLable = new Label();
                propertLable.AutoSize = true;
                propertLable.Text = "Value";
                propertLable.Height = 33;
                propertLable.TextAlign = ContentAlignment.MiddleCenter;
                propertLable.Anchor = AnchorStyles.Left;
                propertLable.ForeColor = Color.DarkGray;
                propertLable.Font = new Font(propertLable.Font.FontFamily, 10, FontStyle.Bold | FontStyle.Underline);
                groupTable.Controls.Add(propertLable, 1, groupTable.RowCount);

                groupTable.RowCount++;

                foreach (var detail in generalDetails[j])
                {
                    // Rows whose value is empty or contains "ERR" are left out, so a detail the
                    // device could not read gets no row at all.
                    if (string.IsNullOrEmpty(detail.Value))
                        continue;

                    if (detail.Value.Contains("ERR"))
                        continue;

                    groupTable.RowCount++;
                    groupTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    Label propertyName = new Label();
                    propertyName.Text = detail.Name;
                    propertyName.Width = 120;
                    propertyName.Anchor = AnchorStyles.Left;
                    propertyName.Font = new Font(propertLable.Font.FontFamily, 9, FontStyle.Bold);
                    groupTable.Controls.Add(propertyName, 0, groupTable.RowCount);

                    // DHCP is the only detail shown as a checkbox. It has no Set Value button
                    // because CB_CheckStateChanged sends the change as soon as the box is toggled.
                    if (detail.Name == "DHCP")
                    {
                        CheckBox checkValue = new CheckBox();
                        checkValue.Width = 120;
                        checkValue.Tag = detail;
                        // Any trimmed value other than "0" counts as on: "1" gives checked, " 0 "
                        // gives unchecked.
                        checkValue.Checked = detail.Value.Trim() != "0";

                        isDhcpOn = checkValue.Checked;
                        checkValue.Enabled = detail.Editable && enableEdit;
                        // The handler is attached after Checked is set, so building the row sends
                        // nothing to the device.
                        checkValue.CheckStateChanged += CB_CheckStateChanged;
                        groupTable.Controls.Add(checkValue, 1, groupTable.RowCount);

                    }
                    else
                    {
                        KEdit editValue = new KEdit();
                        editValue.Width = 120;
                        editValue.Tag = detail;
                        editValue.Text = detail.Value;
                        // Text and EditText both start at the device value; SetChangedDetail later
                        // reads EditText.
                        editValue.EditText = detail.Value;
                        editValue.Enabled = detail.Editable && enableEdit;
                        // Typing enables this row's Set Value button through DetailChanged.
                        editValue.TextChanged += DetailChanged;
                        groupTable.Controls.Add(editValue, 1, groupTable.RowCount);
                    }
                    if (detail.Name != "DHCP")
                    {
                        KButton setValue = new KButton();
                        setValue.Width = 90;
                        setValue.Tag = detail;
                        setValue.Text = "Set Value";
                        setValue.Visible = detail.Editable && enableEdit;
                        setValue.Anchor = AnchorStyles.None;
                        // Starts disabled and is enabled by the first text change in its row, so
                        // an unchanged value is not sent again.
                        setValue.Enabled = false;
                        setValue.Click += SetChangedDetail;
                        groupTable.Controls.Add(setValue, 2, groupTable.RowCount);
                    }
                }

                // Done after the loop because the DHCP row may come after the text rows it
                // disables.
                if (isDhcpOn)
                {
                    foreach (var child in groupTable.Controls)
                    {
                        if (child is KEdit)
                        {
                            ((KEdit)child).Enabled = false;
                        }
                    }
                }
                // AutoSize is turned on only once the group is filled.
                groupTable.AutoSize = true;
                tableMaster.Controls.Add(groupTable, 0, tableMaster.RowCount);
                tableMaster.RowCount++;
                tableMaster.AutoSize = true;
            }
            // tableMaster goes into the single cell of tableDetails, whose AutoScroll lets long
            // lists scroll within its 600x300 maximum size.
            this.tableDetails.Controls.Add(tableMaster, 0, 0);

            tableDetails.Top = 45;
            tableDetails.Visible = true;
        }

        private void CB_CheckStateChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            DeviceDetail change = (DeviceDetail)cb.Tag;

            // The new state is sent as "1" or "0" at once, before the neighbouring fields are
            // changed.
            sendToDevice(change, (cb.Checked ? 1 : 0).ToString());

            // The checkbox's parent is its own group table, so only that group's fields are
            // affected.
            TableLayoutPanel table = (TableLayoutPanel)cb.Parent;

            // When on, every text field and Set Value button in the group is disabled.
            if (cb.Checked)
            {
                foreach (var child in table.Controls)
                {
                    if (child is KEdit)
                    {
                        ((KEdit)child).Enabled = false;
                    }
                    if (child is KButton)
                    {
                        ((KButton)child).Enabled = false;
                    }
                }
            }
            else
            {
                foreach (var child in table.Controls)
                {
                    if (child is KEdit)
                    {
                        KEdit item = (KEdit)child;
                        // Each field is re-enabled by its detail's own Editable flag. The Set
                        // Value buttons stay disabled until their text changes again.
                        item.Enabled = ((DeviceDetail)item.Tag).Editable;
                    }
                }
            }
        }

        private string checkIPAddressValidity(string ip, string type)
        {
            try
            {
                string[] splitV = ip.Split('.');
                if (splitV.Length != 4)
                    return null;

                byte tmp;
                byte[] addrBytes = new byte[4];
                for (var j = 0; j < 4; j++)
                {
                    if (byte.TryParse(splitV[j], out tmp))
                        addrBytes[j] = tmp;
                    else
                        return null;
                }
                IPAddress tmpIP = new IPAddress(addrBytes);

                switch (type)
                {
                    case "IP Address":
                        return (tmpIP != null && tmpIP.GetAddressBytes().First() <= 223 &&
                            tmpIP.ToString() != "127.0.0.1" && tmpIP.ToString() != "0.0.0.0")
                            ? tmpIP.ToString() : null;
                    case "Gateway":
                        return (tmpIP != null && tmpIP.GetAddressBytes().First() <= 223 &&
                            tmpIP.ToString() != "127.0.0.1" && tmpIP.ToString() != "0.0.0.0")
                            ? tmpIP.ToString() : null;
                    case "Mask":
                        return (tmpIP != null && tmpIP.ToString() != "127.0.0.1")
                            ? tmpIP.ToString() : null;
                }
                throw new Exception();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only when IPAddress.Parse accepts the trimmed text; the exception it throws
        /// otherwise becomes false.
        /// </summary>
        private bool checkIPSyntaxValidity(string ip)
        {
            try
            {
                IPAddress.Parse(ip.Trim());

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void SetChangedDetail(object sender, EventArgs e)
        {
            // The sender is a Set Value button, and its parent is the group table.
            Control ctrl = (Control)sender;
            TableLayoutPanel table = (TableLayoutPanel)ctrl.Parent;

            // get the value from text box
            KEdit editValue = (KEdit)table.GetNextControl(ctrl, false);
            // The control before the button in the table's tab order is taken as the row's KEdit.
            // Its Tag supplies the DeviceDetail to change.
            DeviceDetail detail = (DeviceDetail)editValue.Tag;
            // Each known name has its own check. When a check fails, an error is shown and nothing
            // is sent.
            switch (detail.Name)
            {
                case "Unit Name":
                    sendToDevice(detail, editValue.EditText);
                    break;
                case "IP Address":
                    string ipaddress = checkIPAddressValidity(editValue.EditText, "IP Address");
                    // Only the IP address asks for confirmation. Cancel leaves without sending,
                    // and the result of the validity check is tested only after OK.
                    if (MessageDialog.ShowDialog(this, "Warning!",
                        "This will set the new value to the device, are you sure?", MessageDialogType.OKCancel, true) == DialogResult.OK)
                    {
                        if (string.IsNullOrEmpty(ipaddress))
                        {
                            ErrorDialog.ShowDialog(this, "Illegal IP Address.", true);
                            return;
                        }
                    }
                    else
                        break;

                    // Sends the text as typed, not the dotted form returned by the check.
                    sendToDevice(detail, editValue.EditText);
                    break;
                case "Gateway":
                    string gateway = checkIPAddressValidity(editValue.EditText, "Gateway");
                    if (string.IsNullOrEmpty(gateway))
                    {
                        ErrorDialog.ShowDialog(this, "Illegal Gateway Address.", true);
                        return;
                    }
                    sendToDevice(detail, editValue.EditText);
                    break;
                case "Mask":
                    string mask = checkIPAddressValidity(editValue.EditText, "Mask");
                    if (string.IsNullOrEmpty(mask))
                    {
                        ErrorDialog.ShowDialog(this, "Illegal Mask Address.", true);
                        return;
                    }
                    sendToDevice(detail, editValue.EditText);
                    break;
                case "UDP Port":
                    int tmp;
                    // The port must parse as a whole number from 0 to 65535.
                    if (int.TryParse(editValue.EditText, out tmp) && tmp >= 0 && tmp <= UInt16.MaxValue)
                        sendToDevice(detail, editValue.EditText);
                    else
                    {
                        ErrorDialog.ShowDialog(this, "Illegal UDP Port", true);
                        return;
                    }
                    break;
                case "DHCP":
                    decimal dh;
                    // Accepts any text that parses to exactly 0 or 1, such as "1.0", and sends the
                    // text unchanged.
                    if (decimal.TryParse(editValue.EditText, out dh) && (dh == 0 || dh == 1))
                        sendToDevice(detail, editValue.EditText);
                    else
                    {
                        ErrorDialog.ShowDialog(this, "DHCP must be 0 or 1", true);
                        return;
                    }
                    break;
                default:
                    // A detail with no check of its own is sent as it is, like the unit name.
                    sendToDevice(detail, editValue.EditText);
                    break;
            }
        }

        /// <summary>
        /// Writes newValue into the detail before calling setDeviceDetail, so the shared
        /// DeviceDetail holds the new value even when the device reports a failure. Any reply
        /// containing "ERR" counts as a failure. A success in the "Connectivity" group adds a
        /// reminder to reconnect.
        /// </summary>
        private void sendToDevice(DeviceDetail detail, string newValue)
        {
            detail.Value = newValue;
            string res = connect.setDeviceDetail(detail);
            if (!(res.Contains("ERR")))
            {
                MessageDialog.ShowDialog(this, "Change set successfully.", false);
                if (detail.GroupId.Equals("Connectivity"))
                    MessageDialog.ShowDialog(this, "Please reconnect to device with new settings.", false);
            }
            else
                MessageDialog.ShowDialog(this, "Failed to set the change.", false);
        }

        /// <summary>
        /// Enables the control that follows the edited KEdit in tab order, which is the Set Value
        /// button of its row.
        /// </summary>
        private void DetailChanged(object sender)
        {
            Control ctrl = (Control)sender;
            TableLayoutPanel table = (TableLayoutPanel)ctrl.Parent;

            Control button = table.GetNextControl(ctrl, true); // the next control after txt box is button

            button.Enabled = true;
        }

        /// <summary>
        /// Enter and Escape both close the dialog and are consumed. Pressing Enter in a value field
        /// therefore closes the dialog without setting anything; values are sent only by Set Value
        /// or by the DHCP checkbox.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                closeButton_Click(null, null);
                return true;
            }

            if (keyData == Keys.Escape)
            {
                closeButton_Click(null, null);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposing the designer container also releases timer1, which was created on it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed controls. The detail rows are added later by PresentDeatils.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableDetails = new System.Windows.Forms.TableLayoutPanel();
            this.closeButton = new ZalroNo.KControls.KButton();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tableDetails
            // 
            this.tableDetails.AutoScroll = true;
            this.tableDetails.AutoScrollMargin = new System.Drawing.Size(15, 15);
            this.tableDetails.BackColor = System.Drawing.Color.White;
            this.tableDetails.ColumnCount = 1;
            this.tableDetails.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableDetails.Location = new System.Drawing.Point(22, 58);
            this.tableDetails.Margin = new System.Windows.Forms.Padding(13);
            this.tableDetails.MaximumSize = new System.Drawing.Size(600, 300);
            this.tableDetails.Name = "tableDetails";
            this.tableDetails.Padding = new System.Windows.Forms.Padding(0, 0, 15, 0);
            this.tableDetails.RowCount = 1;
            this.tableDetails.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableDetails.Size = new System.Drawing.Size(570, 300);
            this.tableDetails.TabIndex = 0;
            // 
            // closeButton
            // 
            this.closeButton.ActualColor = System.Drawing.Color.FromArgb(((int)(((byte)(148)))), ((int)(((byte)(149)))), ((int)(((byte)(153)))));
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.BackColor = System.Drawing.Color.White;
            this.closeButton.ButtonBorderColor = System.Drawing.Color.White;
            this.closeButton.ButtonEnabled = true;
            this.closeButton.ButtonText = "Close";
            this.closeButton.DisabledImage = null;
            this.closeButton.DrawImage = false;
            this.closeButton.FontSize = 9;
            this.closeButton.Image = null;
            this.closeButton.ImagePosition = new System.Drawing.Point(0, 0);
            this.closeButton.Location = new System.Drawing.Point(520, 394);
            this.closeButton.Name = "closeButton";
            this.closeButton.OverImage = null;
            this.closeButton.Seleceted = false;
            this.closeButton.SelecetedImage = null;
            this.closeButton.SelectOnClick = false;
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DeviceDetails
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(616, 429);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.tableDetails);
            this.Name = "DeviceDetails";
            this.Text = "Device Details";
            this.Load += new System.EventHandler(this.DeviceDetails_Load);
            this.Controls.SetChildIndex(this.tableDetails, 0);
            this.Controls.SetChildIndex(this.closeButton, 0);
            this.ResumeLayout(false);

        }
    }
}
