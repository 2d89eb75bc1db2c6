/*
 * Shows a list of strings as clickable KToggle controls in a grid of a chosen column count and
 * reports which one is selected once the dialog closes. The constructor copies the list and
 * titles; column count, initial selection and item bounds are read only by the Load handler, so
 * their setters must be called before the form is shown. On Load the toggles are built inside a
 * column table nested in a row table placed in lbItems, the form is resized around them, and every
 * toggle click goes to selectItem. OK and Cancel set the dialog result and close, after which
 * GetSelectedIndex scans the toggles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalroNo.KResources;

namespace ZalroNo.KControls
{
    public partial class KListDlg : KDialog
    {
        /// <summary>
        /// Filled with AddRange in the constructor, so adding to or removing from the caller's list
        /// later does not change the dialog.
        /// </summary>
        List<string> items = new List<string>();
        private bool singleSelect = true;
        private string dlgTitle = String.Empty;
        private string dlgText = String.Empty;
        private int numColumns = 1;
        /// <summary>
        /// Offset and size given to every toggle through SetBounds before it is placed in the
        /// table.
        /// </summary>
        private System.Drawing.Rectangle itemBounds = new Rectangle(0, 0, 150, 30);
        /// <summary>
        /// Built on Load in the same order as items, so an index here is also an index into items;
        /// before Load it is empty and GetSelectedIndex returns -1.
        /// </summary>
        private List<KToggle> lstItems = new List<KToggle>();
        /// <summary>
        /// -1 means nothing is selected when the dialog opens.
        /// </summary>
        private int currentSelection = -1;

        public KListDlg(List<string> lst, string title, string listTitle, bool singleselect = true)
        {
            InitializeComponent();
            items.AddRange(lst);
            singleSelect = singleselect;
            dlgTitle = title;
            dlgText = listTitle;
        }

        public void SetNumColumns(int num)
        {
            numColumns = num;
        }

        /// <summary>
        /// The value is used on Load as an index into the toggles, so it must be below the item
        /// count or -1.
        /// </summary>
        public void SetCurrentSelection(int num)
        {
            currentSelection = num;
        }

        public void SetItemBounds(Rectangle rect)
        {
            itemBounds = rect;
        }

        /// <summary>
        /// Returns the first selected toggle, so with multiple selection only the lowest selected
        /// index is reported; -1 when none is selected.
        /// </summary>
        public int GetSelectedIndex()
        {
            for (int i = 0; i < lstItems.Count; i++)
            {
                if (lstItems[i].Selected)
                    return i;
            }

            return -1;
        }

        private void KListDlg_Load(object sender, EventArgs e)
        {
            this.Text = dlgTitle;
            lblList.Text = dlgText;

            // The panel stays hidden while its contents are rebuilt and is shown again once sized.
            lbItems.Visible = false;

            lbItems.AutoSize = false;
            lbItems.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            lbItems.Controls.Clear();
            lbItems.RowCount = 0;
            lbItems.ColumnCount = 1;
            // The designer's two column and row styles are replaced by one auto-sized cell that
            // will hold rowTable.
            lbItems.RowStyles.Clear();
            lbItems.ColumnStyles.Clear();
            lbItems.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            lbItems.RowCount += 1;
            lbItems.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            TableLayoutPanel colTable = new TableLayoutPanel();
            TableLayoutPanel rowTable = new TableLayoutPanel();

            colTable.AutoSize = false;
            colTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            colTable.RowCount = 0;
            colTable.ColumnCount = numColumns;
            colTable.RowStyles.Clear();
            colTable.ColumnStyles.Clear();

            for (int i = 0; i < numColumns; i++)
                colTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            colTable.BackColor = Color.White;

            rowTable.AutoSize = false;
            rowTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            rowTable.RowCount = 1;
            rowTable.RowStyles.Clear();
            rowTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            rowTable.ColumnCount = 1;
            rowTable.ColumnStyles.Clear();
            rowTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rowTable.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            rowTable.BackColor = Color.White;

            // Rounded up so a last, partly filled row is added too; for example 7 items in 2
            // columns gives 4. A column count of zero throws DivideByZeroException.
            int numRows = (items.Count + numColumns - 1) / numColumns;

            int r = 0;
            int c = 0;

            for (int i = 0; i < items.Count; i++)
            {
                // One row is added per item until numRows is reached, so each row exists before an
                // item lands in it: with 7 items in 2 columns, items 0 to 3 add the 4 rows.
                if (colTable.RowCount < numRows)
                {
                    colTable.RowCount++;
                    colTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                    KToggle tgl = new KToggle();
                    tgl.SetBounds(itemBounds.X, itemBounds.Y, itemBounds.Width, itemBounds.Height);
                    tgl.addLabel(items[i], StringAlignment.Center, StringAlignment.Center, false);
                    tgl.selectedClick += selectItem;

                    colTable.Controls.Add(tgl, c, r);
                    lstItems.Add(tgl);

                c++;

                // The items fill a row of numColumns toggles, then the next row.
                if (c >= numColumns)
                {
                    r++;
                    c = 0;
                }
            }

            // Auto-sizing is turned on only after all toggles are added, so each panel takes its
            // size from the filled content.
            colTable.AutoSize = true;

            rowTable.Controls.Add(colTable);
            rowTable.AutoSize = true;

            lbItems.Controls.Add(rowTable);
            lbItems.AutoSize = true;

            lbItems.Visible = true;

            // The form is 50 pixels wider and 150 pixels taller than the list, leaving room for
            // the label above and the bottom-right anchored buttons below.
            this.Size = new System.Drawing.Size(lbItems.Size.Width + 50, lbItems.Size.Height + 150);

            // Applied here because the toggles exist only after the loop above.
            if (currentSelection >= 0)
                lstItems[currentSelection].Selected = true;

        }

        private void selectItem(object sender)
        {
            KToggle tgl = (KToggle)sender;

            // In single select, clearing every toggle before setting the clicked one keeps at most
            // one selected; otherwise a click toggles the item.
            if (singleSelect)
                foreach(KToggle tgl1 in lstItems)
                   tgl1.Selected = false;

            tgl.Selected = singleSelect || !tgl.Selected;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close lets the caller of ShowDialog tell OK from Cancel
            // and then read GetSelectedIndex.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

    }
}
