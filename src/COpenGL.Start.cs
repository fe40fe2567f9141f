/*
 * Builds the OpenGL view as a child window of the host form, and later tears it down. The
 * constructor creates and shows the window, takes its device context, sets a double-buffered pixel
 * format that asks for stereo, and creates a GL context and makes it current. It then creates the
 * shader handlers and haptics error forms and allocates a zeroed model in unmanaged memory before
 * sizing the scene. ReleaseResources undoes this in reverse: model, context, device context,
 * window.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GLSL;

namespace OpenGLForm
{
    public partial class COpenGL
    {
        public unsafe COpenGL(Form parentForm, int width, int height)
        {
            // WS_CHILD | WS_CLIPSIBLINGS | WS_CLIPCHILDREN, at 0,0 on the host form.
            cp = new CreateParams
            {
                Caption = "", Width = width, Height = height, Parent = parentForm.Handle,
                Style = 0x40000000 | 0x04000000 | 0x02000000
            };
            // The native window has to exist here, since GetDC below needs Handle.
            CreateHandle(cp);
            Globals.ShowWindow(Handle, 5);

            m_hDC = Globals.GetDC(Handle);
            var pfd = new Globals.PIXELFORMATDESCRIPTOR
            {
                nSize = (ushort) sizeof(Globals.PIXELFORMATDESCRIPTOR), nVersion = 1, cColorBits = 32, cDepthBits = 24,
                dwFlags = Globals.PFD_DRAW_TO_WINDOW | Globals.PFD_SUPPORT_OPENGL | Globals.PFD_DOUBLEBUFFER | Globals.PFD_STEREO
            };
            var format = Globals.ChoosePixelFormat(m_hDC, &pfd);
            Globals.SetPixelFormat(m_hDC, format, &pfd);
            // ChoosePixelFormat returns the closest format, not an exact one, so reading it back
            // makes stereoSupport report what the driver gave rather than what was asked for.
            Globals.DescribePixelFormat(m_hDC, format, pfd.nSize, &pfd);
            stereoSupport = (pfd.dwFlags & Globals.PFD_STEREO) != 0;
            m_hglrc = Globals.wglCreateContext(m_hDC);
            // The context must be current before ReSizeGLScene issues its GL calls at the end.
            Globals.wglMakeCurrent(m_hDC, m_hglrc);

            shader_handler = new ShaderHandler();
            phong_shader_handler = new ShaderHandler();
            hapticSlowError = new MGI.SlowHapticErrorBox();
            forceError = new MGI.HapticsForceErrorForm();
            velError = new MGI.HapticsVelErrorForm();
            spherePenError = new MGI.HapticsSpherePenetrationErrorForm();

            // AllocHGlobal does not zero memory, so the next line clears it, leaving every buffer
            // null and every count zero before the model's first free.
            my_ELN_Model = (ElasticNetworkModel*) Marshal.AllocHGlobal(sizeof(ElasticNetworkModel));
            *my_ELN_Model = default(ElasticNetworkModel);
            newCamZ = currentCamZ = 50.0f;
            ReSizeGLScene(width, height);
        }

        private unsafe void ReleaseResources()
        {
            Globals.ElnRelease(my_ELN_Model);
            my_ELN_Model = null;
            // The context is detached from the thread before it is deleted.
            Globals.wglMakeCurrent(null, null);
            Globals.wglDeleteContext(m_hglrc);
            m_hglrc = null;
            Globals.ReleaseDC(Handle, m_hDC);
            m_hDC = null;
            // Under Mono, NativeWindow.DestroyHandle takes every window for a Control's and throws;
            // the window is destroyed through user32's DestroyWindow, and its handle released.
            Globals.DestroyWindow(Handle);
            // Clears Handle to zero without destroying the window a second time.
            ReleaseHandle();
        }
    }
}
