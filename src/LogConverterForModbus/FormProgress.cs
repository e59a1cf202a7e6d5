/*
 * A small form showing the marquee progress bar built in InitializeComponent.
 */
using System.Windows.Forms;

namespace LogConverterForModbus
{
    public partial class FormProgress : Form
    {
        public FormProgress()
        {
            InitializeComponent();
        }
    }
}
