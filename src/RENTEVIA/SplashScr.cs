/*
 * Splash form whose layout, a version label over a stretched background image, comes from
 * InitializeComponent.
 */
using System;
using System.Windows.Forms;

namespace RENTEVIA
{
    public partial class SplashScr : Form
    {
        public SplashScr()
        {
            InitializeComponent();

        }

        private void SplashScr_Load(object sender, EventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
