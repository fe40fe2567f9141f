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
            CreateHandle(cp);
            Module1.ShowWindow(Handle, 5);

            m_hDC = Module1.GetDC(Handle);
            var pfd = new Module1.PIXELFORMATDESCRIPTOR
            {
                nSize = (ushort) sizeof(Module1.PIXELFORMATDESCRIPTOR), nVersion = 1, cColorBits = 32, cDepthBits = 24,
                dwFlags = Module1.PFD_DRAW_TO_WINDOW | Module1.PFD_SUPPORT_OPENGL | Module1.PFD_DOUBLEBUFFER | Module1.PFD_STEREO
            };
            var format = Module1.ChoosePixelFormat(m_hDC, &pfd);
            Module1.SetPixelFormat(m_hDC, format, &pfd);
            Module1.DescribePixelFormat(m_hDC, format, pfd.nSize, &pfd);
            stereoSupport = (pfd.dwFlags & Module1.PFD_STEREO) != 0;
            m_hglrc = Module1.wglCreateContext(m_hDC);
            Module1.wglMakeCurrent(m_hDC, m_hglrc);

            shader_handler = new ShaderHandler();
            phong_shader_handler = new ShaderHandler();
            hapticSlowError = new MGI.SlowHapticErrorBox();
            forceError = new MGI.HapticsForceErrorForm();
            velError = new MGI.HapticsVelErrorForm();
            spherePenError = new MGI.HapticsSpherePenetrationErrorForm();

            my_ELN_Model = (ElasticNetworkModel*) Marshal.AllocHGlobal(sizeof(ElasticNetworkModel));
            *my_ELN_Model = default(ElasticNetworkModel);
            newCamZ = currentCamZ = 50.0f;
            ReSizeGLScene(width, height);
        }

        private unsafe void ReleaseResources()
        {
            Module1.ElnRelease(my_ELN_Model);
            my_ELN_Model = null;
            Module1.wglMakeCurrent(null, null);
            Module1.wglDeleteContext(m_hglrc);
            m_hglrc = null;
            Module1.ReleaseDC(Handle, m_hDC);
            m_hDC = null;
            // Under Mono, NativeWindow.DestroyHandle takes every window for a Control's and throws;
            // the window is destroyed through user32's DestroyWindow, and its handle released.
            Module1.DestroyWindow(Handle);
            ReleaseHandle();
        }
    }
}
