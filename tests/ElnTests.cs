/*
 * Drives the elastic network model through the view's public methods in the order the host uses.
 * Each test gets a fresh form and view, plus a new temporary working directory holding a
 * three-residue HDV file and a two-line PPY file, so the files the model writes by relative name
 * land there. Dispose restores the old directory. Load passes the file names and nine eigenvalues,
 * six of them zero. The tests check counts and measures, the CSV, the colours, the printed state
 * and refused data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenGLForm;
using Xunit;

public unsafe class ElnTests : IDisposable
{
    readonly Form form = new Form { ClientSize = new Size(100, 100) };
    readonly COpenGL view;
    readonly string oldDirectory = Environment.CurrentDirectory;

    public ElnTests()
    {
        form.Show();
        view = new COpenGL(form, 100, 100);
        // A new GUID directory keeps runs from sharing output files.
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllText("net.hdv", "A 0 0 0\nA 1.5 0 0\nB 0 2 0\n");
        // Two groups for three residues, so the third takes no group colour.
        File.WriteAllText("net.ppy", "2\n3\n");
    }

    public void Dispose()
    {
        view.Dispose();
        form.Dispose();
        Environment.CurrentDirectory = oldDirectory;
    }

    // The host's part: the files, then 3N eigenvalues, lowest first.
    void Load(params string[] files)
    {
        Assert.True(view.recieveELNFileNames(files));
        // The six zeros fall below the 1e-6 cut, leaving modes 1, 2 and 4.
        double[] values = { 0, 0, 0, 0, 0, 0, 1, 2, 4 };
        view.insertThreeN(values.Length);
        for (var i = 0; i < values.Length; i++) view.addEigenValueToELN(values[i], i);
        view.finalizeEigenValues(values.Length);
    }

    string[] Network()
    {
        view.writeNewElasticNetworkData(null);
        return File.ReadAllLines("ELN_Network.dat");
    }

    [Fact]
    public void EigenDataGivesModesAndMeasures()
    {
        // Here the PPY name comes first and elsewhere the HDV name does, so either order is
        // expected to load.
        Load("net.ppy", "net.hdv");
        Assert.True(view.checkEigenData());
        var bar = new ProgressBar();
        Assert.Equal(3, view.calcMaxPossibleModes(bar));
        // One progress step for each of the nine eigenvalues.
        Assert.Equal(9, bar.Value);
        Assert.True(Globals.runningELN);
        // 1 + 1/2 + 1/4 = 1.75.
        Assert.Equal(1.75, view.getRTotal(), 12);
        Assert.Equal(1 / 1.75, view.getRM(1), 12);
        Assert.Equal(1, view.getRM(3), 12);
        Assert.Equal(0.5 / 1.75, view.getRMSingle(2), 12);
    }

    [Fact]
    public void DiagnosticsHaveARowAMode()
    {
        Load("net.hdv");
        view.calcMaxPossibleModes(new ProgressBar());
        view.createSpreadSheetDiagnostics();
        Assert.Equal(new[]
        {
            "Mode,Eigenvalue,R single,R cumulative",
            FormattableString.Invariant($"1,1,{1 / 1.75},{1 / 1.75}"),
            FormattableString.Invariant($"2,2,{0.5 / 1.75},{1.5 / 1.75}"),
            FormattableString.Invariant($"3,4,{0.25 / 1.75},1")
        }, File.ReadAllLines("ELN_Diagnostics.csv"));
    }

    [Fact]
    public void ColoursByChainGroupAndBackbone()
    {
        Load("net.hdv", "net.ppy");
        Assert.Equal(new[] { "0 0 0 0 1 1 1", "0 1.5 0 0 1 1 1", "1 0 2 0 1 1 1" }, Network());
        view.colourELNChains();
        Assert.Equal(new[] { "0 0 0 0 1 0 0", "0 1.5 0 0 1 0 0", "1 0 2 0 0 1 0" }, Network());
        view.colourELNGroups();
        // Groups 2 and 3 pick blue and yellow; the third residue stays green from the chain
        // colouring.
        Assert.Equal(new[] { "0 0 0 0 0 0 1", "0 1.5 0 0 1 1 0", "1 0 2 0 0 1 0" }, Network());
        view.setELNRenderingDataUp();
        view.setBBColour(new Vector3d { x = 0.5, y = 0.25, z = 1 });
        Assert.All(Network(), line => Assert.EndsWith(" 0.5 0.25 1", line));
    }

    [Fact]
    public void PrintedStateFollowsTheModeChoice()
    {
        Load("net.hdv");
        view.calcMaxPossibleModes(new ProgressBar());
        view.selectSliderAmount(5);
        // A slider of 5 is clamped to the 3 modes.
        view.setupSelectedELNemoModes();
        view.setElasticNetworkModeState(2);
        Assert.Equal("residues 3,threeN 9,eigenvaluesRead 9,maxModes 3,sliderAmount 5,selectedModes 3,modeState 2,", Print());
        view.deselectAll();
        Assert.Contains("sliderAmount 0,selectedModes 0", Print());
    }

    string Print()
    {
        var writer = new StringWriter();
        // The handle lets the writer travel as an IntPtr, and it is freed only after the print
        // call.
        var handle = GCHandle.Alloc(writer);
        var stream = new OutputStream { Writer = GCHandle.ToIntPtr(handle) };
        view.printELN_DATA_(&stream);
        handle.Free();
        return writer.ToString().Replace(Environment.NewLine, ",");
    }

    [Fact]
    public void DataThatDoesNotFitIsRefused()
    {
        Load("net.hdv");
        view.insertThreeN(6);
        view.finalizeEigenValues(6);
        Assert.False(view.checkEigenData());
        Load("net.hdv");
        view.removeAllResidues();
        Assert.False(view.checkEigenData());

        var timer = new Timer { Interval = 100, Enabled = true };
        // Closes the last open form, so that any window the refused call opens modally does not
        // stall the test.
        timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Last().Close();
        Assert.False(view.recieveELNFileNames(new[] { "net.ppy" }));
        timer.Dispose();
    }
}
