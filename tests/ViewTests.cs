/*
 * Checks the view's GL and window state by reading it back through libGL and X11 directly. Each
 * test creates a 300 by 200 form with a view on it. The view's context stays current, so the GL
 * queries here see its state. Field reads and writes private view fields by reflection for the
 * camera and wireframe checks.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenGLForm;
using Xunit;

public class ViewTests : IDisposable
{
    [DllImport("libGL.so.1")] static extern void glGetIntegerv(uint name, int[] values);
    [DllImport("libGL.so.1")] static extern void glGetDoublev(uint name, double[] values);
    [DllImport("libGL.so.1")] static extern void glScalef(float x, float y, float z);
    [DllImport("libGL.so.1")] static extern void glClearColor(float r, float g, float b, float a);
    [DllImport("libGL.so.1")] static extern void glClear(uint mask);
    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] static extern IntPtr XGetImage(IntPtr display, IntPtr window, int x, int y, uint w, uint h, UIntPtr planes, int format);
    [DllImport("libX11.so.6")] static extern UIntPtr XGetPixel(IntPtr image, int x, int y);
    [DllImport("libGL.so.1")] static extern IntPtr glXGetCurrentContext();

    readonly Form form = new Form { ClientSize = new Size(300, 200) };
    readonly COpenGL view;

    public ViewTests()
    {
        form.Show();
        view = new COpenGL(form, 300, 200);
    }

    public void Dispose()
    {
        // DisposeReleasesAll disposes the view itself and leaves Handle zero, which keeps it from
        // being disposed twice.
        if (view.Handle != IntPtr.Zero) view.Dispose();
        form.Dispose();
    }

    internal static object Field(object o, string name, object value = null)
    {
        var field = o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        // A null value means read only; either way the field's current value is returned.
        if (value != null) field.SetValue(o, value);
        return field.GetValue(o);
    }

    [Fact]
    public void ResizeSetsViewportAndPerspective()
    {
        view.ReSizeGLScene(200, 100);
        var viewport = new int[4];
        glGetIntegerv(0x0BA2, viewport);
        Assert.Equal(new[] { 0, 100, 200, 100 }, viewport);
        var m = new double[16];
        glGetDoublev(0x0BA7, m);
        double near = 1 / Math.Tan(Math.PI / 9), far = near + 18000;
        // In gluPerspective's matrix the first diagonal entry is the second one divided by the
        // aspect, here 200 / 100 = 2, so about 2.7475 / 2 = 1.3737.
        Assert.Equal(near / 2, m[0], 4);
        Assert.Equal(near, m[5], 4);
        Assert.Equal((far + near) / (near - far), m[10], 4);
        Assert.Equal(-1, m[11], 4);
        // With far set 18000 beyond near, this works out to about -5.496.
        Assert.Equal(2 * far * near / (near - far), m[14], 2);
    }

    [Fact]
    public void ReleaseSlabModeLeavesIdentityModelview()
    {
        // Puts a scale of 2 on mode 0x1700's matrix and switches to 0x1701, so the test can see
        // whether releaseSlabMode returns to 0x1700 and leaves identity there.
        Globals.glMatrixMode(0x1700);
        glScalef(2, 2, 2);
        Globals.glMatrixMode(0x1701);
        view.releaseSlabMode();
        var mode = new int[1];
        glGetIntegerv(0x0BA0, mode);
        Assert.Equal(0x1700, mode[0]);
        var m = new double[16];
        glGetDoublev(0x0BA6, m);
        Assert.Equal(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }, m);
    }

    [Fact]
    public void SwapPresentsTheFrame()
    {
        // Clears to opaque red; only the swap should make it visible in the window.
        glClearColor(1, 0, 0, 1);
        glClear(0x4000);
        view.SwapOpenGLBuffers();
        // What the window shows, read from the X server.
        var image = XGetImage(XOpenDisplay(IntPtr.Zero), view.Handle, 10, 10, 1, 1, new UIntPtr(ulong.MaxValue), 2);
        Assert.Equal(0xFF0000u, (uint) XGetPixel(image, 0, 0));
    }

    [Fact]
    public void PanAndZoomMoveTheCamera()
    {
        view.mouseDownTranslate(100, 100);
        view.shiftCam(150, 150);
        view.shiftCam(200, 150);
        // Two moves from the press, totalling +100 in x and +50 in y, end at xCam -2 and yCam 1.
        Assert.Equal(-2f, (float) Field(view, "xCam"), 4);
        Assert.Equal(1f, (float) Field(view, "yCam"), 4);

        Field(view, "newCamZ", 30f);
        view.scrollUpView();
        // One step is 20.1 in these values: 30 goes to 9.9; from 15, a step up leaves the value
        // unchanged and a step down gives 35.1.
        Assert.Equal(9.9f, (float) Field(view, "newCamZ"), 4);
        Field(view, "newCamZ", 15f);
        view.scrollUpView();
        Assert.Equal(15f, (float) Field(view, "newCamZ"));
        view.scrollDownView();
        Assert.Equal(35.1f, (float) Field(view, "newCamZ"), 4);
    }

    [Fact]
    public void KeysAndSphereSize()
    {
        view.keyboardDown(166);
        // Key 166 leaves wireframe off and key 167 turns it on.
        Assert.False((bool) Field(view, "wireframe"));
        view.keyboardDown(167);
        Assert.True((bool) Field(view, "wireframe"));
        view.setNewSphereSize(0.5f);
        Assert.Equal(new[] { 5f, 5f, 5f }, new[] { Globals.HapticRadiusX, Globals.HapticRadiusY, Globals.HapticRadiusZ });
    }

    [Fact]
    public void DisposeReleasesAll()
    {
        view.Dispose();
        Assert.Equal(IntPtr.Zero, view.Handle);
        // After disposal the thread must have no current GL context.
        Assert.Equal(IntPtr.Zero, glXGetCurrentContext());
        Assert.True(((Form) Field(view, "hapticSlowError")).IsDisposed);
    }
}
