using System;
using System.Windows.Forms;

namespace KIExpertUpdate
{
    static class Program
    {
        /// <summary>
        /// Otvara mali prozor s labelom za status, a kad se prikaže izvrši zamjenu i zatvori se.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Form forma = new Form();
            forma.Text = "KIExpertUpdate";
            forma.Width = 320;
            forma.Height = 100;

            Label lblStatus = new Label();
            lblStatus.Text = "zamjenjujem datoteke...";
            lblStatus.Dock = DockStyle.Fill;
            forma.Controls.Add(lblStatus);

            forma.Shown += delegate
            {
                // pod Monom se prozor iscrta tek ovdje, prije posla
                Application.DoEvents();
                new KIExpertUpdate().IzvrsiZamjenu(args, lblStatus);
                forma.Close();
            };

            Application.Run(forma);
        }
    }
}
