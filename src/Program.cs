/*
 * The start: stands in for the ERP's System menu entry. The OS user name stands in for the ERP's
 * sign-in; --teach gives the Teach Ask Ferox right and --no-right opens it as a user without the
 * Use right.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using FeroxDataLib;

namespace RalneRa
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            AppSession.UserName = Environment.UserName;
            Application.EnableVisualStyles();
            frmAskFerox.ShowAskFerox(!args.Contains("--no-right"), args.Contains("--teach"));
            Form window = Application.OpenForms.OfType<frmAskFerox>().FirstOrDefault();
            if (window != null)
            {
                Application.Run(window);
            }
        }
    }
}
