/*
 * Sets the shared K style and program name, then runs one demonstration chosen by the first
 * argument: reading a packet file, a list dialog, a combo box on a form, a backlight colour
 * conversion, or one of four connection-based dialogs. The commands that need a device share
 * Connect, which returns null unless the user finished ConnectionDlg with a live connection. Exit
 * codes are 0 after a demonstration, 1 when no connection was made, and 2 with the usage text for
 * an unknown or missing command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KComm.Connections;
using KComm.Protocols;
using KCommDialogs;
using kPacketRead;
using kUpload;
using ZalroNo;
using ZalroNo.KControls;

namespace LibraryExample
{
    /// <summary>
    /// Uses each library part on the user's own input; the first argument chooses which.
    /// </summary>
    static class Program
    {
        const string USAGE = "LibraryExample packet FILE [MODEL] | list ITEM... | combo ITEM... | backlight R G B LEVEL\n"
            + "               | connect [PROTOCOL] | details | firmware | command TEXT";

        [STAThread]
        static int Main(string[] args)
        {
            // These static style settings are assigned before the switch, so every dialog and form
            // created below is built after them.
            KStyle.K_PORGRAM_NAME = "Library Example";
            KStyle.SetStyle(KStyle.K_STYLES.K_SOFTWARE_TECH, KStyle.K_CATEGORY.K_UPGRADE);
            // Everything after the command word; Skip never throws, so with a single argument rest
            // is just empty.
            string[] rest = args.Skip(1).ToArray();
            // With no arguments the switch sees "", which matches no case and falls through to the
            // usage text.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "packet":
                    // The temporary folder is handed to the reader as its work directory;
                    // deleteFiles at the end of this case is called once printing and the model
                    // check are done.
                    kPacketReader packet = new kPacketReader(rest[0], System.IO.Path.GetTempPath());
                    packet.printDataOnConsole();
                    // The optional second argument is a model name, e.g. "packet a.kpt X1" also
                    // prints "For X1: yes" or "For X1: no".
                    if (rest.Length > 1)
                        Console.WriteLine("\r\nFor " + rest[1] + ": " + (packet.checkModel(rest[1]) ? "yes" : "no"));
                    packet.deleteFiles();
                    return 0;
                case "list":
                    // The items are the arguments themselves, in order, so the selected index maps
                    // straight back into rest.
                    KListDlg list = new KListDlg(rest.ToList(), "Choose", "Choose one item", true);
                    list.SetNumColumns(2);
                    // OK alone is not enough: a negative index means nothing was picked, and
                    // nothing is printed.
                    if (list.ShowDialog() == DialogResult.OK && list.GetSelectedIndex() >= 0)
                        Console.WriteLine("Chosen: " + rest[list.GetSelectedIndex()]);
                    return 0;
                case "combo":
                    KForm form = new KForm();
                    form.Text = "KComboBox";
                    KComboBox combo = new KComboBox();
                    combo.Items.AddRange(rest);
                    // The first item is selected before the handler is attached, so that initial
                    // selection prints nothing.
                    combo.SelectedIndex = 0;
                    combo.SetBounds(20, 50, 200, 24);
                    combo.SelectedIndexChanged += (o, e) => Console.WriteLine("Chosen: " + combo.Text);
                    form.Controls.Add(combo);
                    // Blocks until the form closes; every later selection change prints the
                    // combo's text.
                    Application.Run(form);
                    return 0;
                case "backlight":
                    // Exactly four arguments are used, each parsed as a byte from 0 to 255, e.g.
                    // "backlight 255 128 0 100".
                    byte[] v = rest.Select(byte.Parse).ToArray();
                    Color color = new BacklightColor(v[0], v[1], v[2], v[3]).RgbColor;
                    Console.WriteLine("R " + color.R + ", G " + color.G + ", B " + color.B);
                    return 0;
                case "connect":
                    // The optional protocol must be spelled as an enum member name, since
                    // Enum.Parse is case-sensitive here; without it p3000 is used.
                    Connection connection = Connect(rest.Length > 0 ? (ProtocolName)Enum.Parse(typeof(ProtocolName), rest[0]) : ProtocolName.p3000);
                    if (connection != null)
                        Console.WriteLine("Connected with " + connection.protocol.GetType().Name);
                    return 0;
                case "details":
                    connection = Connect(ProtocolName.p3000);
                    if (connection == null)
                        return 1;
                    DeviceDetails details = new DeviceDetails();
                    details.SetConnection(connection);
                    details.SetEditable(true);
                    details.SetGroupIdsToPresent(new List<string> { "Unit Info", "Connectivity" });
                    details.ShowDialog();
                    return 0;
                case "firmware":
                    connection = Connect(ProtocolName.p3000);
                    if (connection == null)
                        return 1;
                    // The device's reply to MODEL_NAME is what the update dialog is constructed
                    // with.
                    FirmwareUpdate update = new FirmwareUpdate(connection.SendCommandWaitResponse("MODEL_NAME", true));
                    update.ShowStatusMessages = true;
                    update.setConnection(connection);
                    Console.WriteLine("Upload: " + update.ShowDialog());
                    return 0;
                case "command":
                    connection = Connect(ProtocolName.p3000);
                    if (connection == null)
                        return 1;
                    // The user's text is sent with "\r" appended to end the command line.
                    SendAndWaitDialog send = new SendAndWaitDialog("Sending " + rest[0], rest[0] + "\r", 3000, connection);
                    send.ShowDialog();
                    // The response is read only after the dialog has closed.
                    Console.WriteLine("Reply: " + send.response);
                    return 0;
            }
            Console.Error.WriteLine(USAGE);
            return 2;
        }

        /// <summary>
        /// The connection the user makes in ConnectionDlg, speaking the given protocol; null when cancelled.
        /// </summary>
        static Connection Connect(ProtocolName protocol)
        {
            ConnectionDlg dialog = new ConnectionDlg();
            dialog.enableConnectionType(true, true, true, true);
            dialog.ProtocolName = protocol;
            // Three checks, so callers get a connection only when the dialog was confirmed,
            // produced a connection and that connection reports being connected.
            if (dialog.ShowDialog() != DialogResult.OK || dialog.connect == null || !dialog.connect.isConnected())
                return null;
            return dialog.connect;
        }
    }
}
