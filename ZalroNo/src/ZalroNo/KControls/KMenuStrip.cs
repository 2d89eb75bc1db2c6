using System.Windows.Forms;

namespace ZalroNo.KControls
{
    /// <summary>
    /// A menu strip painted flat in the K colours of CustomColorTable.
    /// </summary>
    public class KMenuStrip : MenuStrip
    {
        public KMenuStrip()
        {
            this.Renderer = new ToolStripProfessionalRenderer(new CustomColorTable());
        }
    }
}
