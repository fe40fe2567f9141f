// The host's part: a Form with the OpenGL view on it. Given an HDV file, a PPY file and a file of
// eigenvalues (one a line), it hands them on to the view's elastic network model first.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenGLForm;

class View : COpenGL
{
    public View(Form form) : base(form, form.ClientSize.Width, form.ClientSize.Height) { }

    // The view's own window takes the mouse buttons: WM_LBUTTONDOWN, and WM_MOUSEMOVE with MK_LBUTTON.
    protected override void WndProc(ref Message m)
    {
        int x = (short) m.LParam, y = (short) ((long) m.LParam >> 16);
        if (m.Msg == 0x201) mouseDownTranslate(x, y);
        if (m.Msg == 0x200 && ((long) m.WParam & 1) != 0) shiftCam(x, y);
        base.WndProc(ref m);
    }
}

static class Program
{
    static void Main(string[] args)
    {
        var form = new Form { Text = "OpenGLForm", ClientSize = new Size(640, 480) };
        form.Show();
        var view = new View(form);
        if (args.Length == 3)
        {
            view.recieveELNFileNames(args.Take(2).ToArray());
            var values = File.ReadAllLines(args[2]).Where(l => l.Trim() != "").Select(double.Parse).ToArray();
            view.insertThreeN(values.Length);
            for (var i = 0; i < values.Length; i++) view.addEigenValueToELN(values[i], i);
            view.finalizeEigenValues(values.Length);
            Console.WriteLine($"checkEigenData {view.checkEigenData()}, calcMaxPossibleModes " +
                $"{view.calcMaxPossibleModes(new ProgressBar())}, getRTotal {view.getRTotal()}, getRM(1) {view.getRM(1)}");
        }
        form.Resize += (s, e) => view.ReSizeGLScene(form.ClientSize.Width, form.ClientSize.Height);
        form.MouseWheel += (s, e) => { if (e.Delta > 0) view.scrollUpView(); else view.scrollDownView(); };
        form.KeyDown += (s, e) => view.keyboardDown(e.KeyValue);
        var timer = new Timer { Interval = 40, Enabled = true };
        timer.Tick += (s, e) => view.SwapOpenGLBuffers();
        form.FormClosing += (s, e) => { timer.Dispose(); view.Dispose(); };
        Application.Run(form);
    }
}
