using System;
using System.Windows.Forms;

namespace OpenGLForm
{
    // The native HDC and HGLRC behind m_hDC and m_hglrc, and the host program's arcball and
    // haptics state: only their addresses are used.
    public struct DeviceContextHandle { }
    public struct RenderContextHandle { }
    public struct ArcBall_t { }
    public struct Haptics { }

    public struct Vector3d
    {
        public double x, y, z;
    }

    // The text stream that a caller opened: Writer is GCHandle.ToIntPtr of its TextWriter.
    public struct OutputStream
    {
        public IntPtr Writer;
    }
}

namespace GLSL
{
    public struct GLShader { }

    // Owns the shaders that the view loads; none are loaded yet, so there is nothing to free.
    public class ShaderHandler : IDisposable
    {
        public void Dispose() { }
    }

    public class GLChecks { }
}

namespace MGI
{
    public class SlowHapticErrorBox : Form { }
    public class HapticsForceErrorForm : Form { }
    public class HapticsVelErrorForm : Form { }
    public class HapticsSpherePenetrationErrorForm : Form { }
}
