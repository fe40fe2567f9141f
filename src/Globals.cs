/*
 * Keeps static screen, camera and haptics state that the program shares, and declares the native
 * calls the view makes. These are window and device-context calls from user32, pixel-format and
 * buffer-swap calls from gdi32, context and matrix calls from opengl32, and the perspective setup
 * from glu32. Device contexts and GL contexts come back as pointers to distinct empty structs, so
 * the compiler stops one being passed where the other is expected.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenGLForm
{
    // The native globals and functions that the view shares with the rest of the program.
    public static unsafe partial class Globals
    {
        public static int ScreenWidth, ScreenHeight, CameraWidth, CameraHeight;
        /// <summary>
        /// ViewTests expects all three to be 5 after setNewSphereSize(0.5f).
        /// </summary>
        public static float HapticRadiusX, HapticRadiusY, HapticRadiusZ;
        /// <summary>
        /// ElnTests expects this to be true once the view has computed the maximum modes.
        /// </summary>
        public static bool runningELN;

        /// <summary>
        /// Sets only the camera pair; the screen sizes are left as they are.
        /// </summary>
        public static void SetCameraDimensions(int width, int height)
        {
            CameraWidth = width;
            CameraHeight = height;
        }

        /// <summary>
        /// Sequential layout keeps the fields in native order; nSize must hold the struct's size
        /// before it is passed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PIXELFORMATDESCRIPTOR
        {
            public ushort nSize, nVersion;
            public uint dwFlags;
            public byte iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift,
                cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits,
                cDepthBits, cStencilBits, cAuxBuffers, iLayerType, bReserved;
            public uint dwLayerMask, dwVisibleMask, dwDamageMask;
        }

        /// <summary>
        /// These are bits of dwFlags; after DescribePixelFormat, PFD_STEREO in the returned flags
        /// tells whether the chosen format has stereo.
        /// </summary>
        public const uint PFD_DOUBLEBUFFER = 1, PFD_STEREO = 2, PFD_DRAW_TO_WINDOW = 4, PFD_SUPPORT_OPENGL = 0x20;

        /// <summary>
        /// Each DC from GetDC goes back through ReleaseDC with the same window.
        /// </summary>
        [DllImport("user32.dll")] public static extern DeviceContextHandle* GetDC(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hWnd, DeviceContextHandle* hDC);
        [DllImport("user32.dll")] public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")] public static extern int DestroyWindow(IntPtr hWnd);
        [DllImport("gdi32.dll")] public static extern int ChoosePixelFormat(DeviceContextHandle* hdc, PIXELFORMATDESCRIPTOR* ppfd);
        [DllImport("gdi32.dll")] public static extern int SetPixelFormat(DeviceContextHandle* hdc, int format, PIXELFORMATDESCRIPTOR* ppfd);
        [DllImport("gdi32.dll")] public static extern int DescribePixelFormat(DeviceContextHandle* hdc, int format, uint size, PIXELFORMATDESCRIPTOR* ppfd);
        [DllImport("gdi32.dll")] public static extern int SwapBuffers(DeviceContextHandle* hdc);
        [DllImport("opengl32.dll")] public static extern RenderContextHandle* wglCreateContext(DeviceContextHandle* hdc);
        /// <summary>
        /// Null for both arguments detaches the thread's current context.
        /// </summary>
        [DllImport("opengl32.dll")] public static extern int wglMakeCurrent(DeviceContextHandle* hdc, RenderContextHandle* hglrc);
        [DllImport("opengl32.dll")] public static extern int wglDeleteContext(RenderContextHandle* hglrc);
        [DllImport("opengl32.dll")] public static extern void glMatrixMode(uint mode);
        [DllImport("opengl32.dll")] public static extern void glLoadIdentity();
        [DllImport("opengl32.dll")] public static extern void glViewport(int x, int y, int width, int height);
        [DllImport("glu32.dll")] public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
    }
}
