/*
 * Empty form that holds a single designer button with no handler.
 */
using System.Windows.Forms;

namespace CalvoNix
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
