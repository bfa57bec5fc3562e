/*
 * Shows a fixed-size form with two EPLabels side by side in code: one made with the parameterless
 * constructor and one given the form's Container. Both turn AutoSize off, so the Location and Size
 * given here hold.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TALSADEX;

namespace EPLabelExample
{
    /// <summary>
    /// A form with EPLabels made both ways: plain, and owned by the form's component container.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var form = new Form { Text = "EPLabel", ClientSize = new Size(320, 110) };
            var components = new Container();
            // The container is disposed when the form closes, so anything the second label
            // registered in it is released together with the form.
            form.FormClosed += (sender, e) => components.Dispose();

            var plain = new EPLabel { Text = "Plain EPLabel", ForeColor = Color.White, BackColor = Color.Navy, AutoSize = false, Location = new Point(10, 10), Size = new Size(300, 40) };
            var contained = new EPLabel(components) { Text = "EPLabel in a container", ForeColor = Color.DarkRed, BackColor = Color.Khaki, AutoSize = false, Location = new Point(10, 60), Size = new Size(300, 40) };
            form.Controls.Add(plain);
            form.Controls.Add(contained);
            Application.Run(form);
        }
    }
}
