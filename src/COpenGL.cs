/*
 * Holds the view and rendering state of a NativeWindow-based OpenGL view, plus a set of native
 * pointers, shader handlers and haptic error forms. Setter and toggle methods flip or store this
 * state. Mouse and scroll handlers turn screen input into camera offsets and a target camera
 * depth. Resize and slab-release rebuild a 40-degree perspective through Globals GL calls. Elastic
 * network work is passed straight to the Globals Eln functions together with the my_ELN_Model
 * pointer. Dispose(true) releases resources and then each owned handler and form in a fixed order.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using GLSL;

namespace OpenGLForm
{
    public partial class COpenGL : NativeWindow, IDisposable
    {
        private bool rotateMe;
        private bool render3DMode;
        /// <summary>
        /// Device context handed to Globals.SwapBuffers when a frame is presented.
        /// </summary>
        private unsafe DeviceContextHandle* m_hDC;
        private unsafe RenderContextHandle* m_hglrc;
        private float rtri;
        private float rquad;
        /// <summary>
        /// Camera offsets accumulated by shiftCam from mouse drags, in screen pixels divided by 50.
        /// </summary>
        private float xCam;
        private float yCam;
        /// <summary>
        /// Last mouse position divided by 50; mouseDownTranslate seeds these and shiftCam measures
        /// each drag step against them.
        /// </summary>
        private float myEQForce;
        private bool showingSelected;
        private bool hapticsTransformations;
        private float slabAmount;
        private float eyeSeperation;
        private readonly MGI.SlowHapticErrorBox hapticSlowError;
        private readonly MGI.HapticsForceErrorForm forceError;
        private readonly MGI.HapticsVelErrorForm velError;
        private readonly MGI.HapticsSpherePenetrationErrorForm spherePenError;
        private unsafe void* handleToFFThread;
        private unsafe void* handleToSimThread;
        private unsafe ArcBall_t* ArcBall;
        private double nearDist;
        private double farDist;
        private double aspect;
        private bool amRenderingSprings;
        private float oldMolXtrans;
        private float oldMolYtrans;
        private float oldMolZtrans;
        private int lastFrameRate;
        private bool hydrogens;
        private bool waters;
        private bool waitingForUser;
        private float zoomT;
        private bool needsToFire;
        private uint warningSign;
        private unsafe Haptics* haptics;
        private float zoomT_INC;
        private float currentCamZ;
        /// <summary>
        /// Target camera depth stepped by 20.1 per scroll notch; the scroll methods keep it from
        /// being pushed to zero or below.
        /// </summary>
        private float newCamZ;
        private readonly ShaderHandler shader_handler;
        private unsafe GLShader* lineShader;
        private readonly ShaderHandler phong_shader_handler;
        private unsafe GLShader* phong_shader;
        private readonly GLChecks glInfo;
        private uint SH_scalefactor_LOC;
        private uint SHEL_scalefactor_LOC;
        private uint SH_shadows_LOC;
        private uint SH_scaleShadows_LOC;
        private bool shaderYESNO;
        /// <summary>
        /// Its Height is used by ReSizeGLScene to place the viewport's lower edge.
        /// </summary>
        private CreateParams cp;
        private ProgressBar my_pBar;
        private int ScaleFactor;
        private int amountOfAtoms;
        private bool shadows;
        private bool showGrid;
        private bool wireframe;
        private bool multiview;
        private bool loadingProtein;
        private bool slabMode;
        private bool usingHaptics;
        private bool showWorkspace;
        private float myComponentWidth;
        private float myComponentHeight;
        private int toggleCheck;
        private float initialZoom;
        private uint crosshairsTexture;
        private float initialHapticRadi;
        private bool renderingBackbone;
        private bool stereoSupport;
        /// <summary>
        /// Native elastic network model pointer passed as the first argument to every Globals Eln
        /// call here.
        /// </summary>
        private unsafe ElasticNetworkModel* my_ELN_Model;

        public unsafe void SwapOpenGLBuffers()
        {
            Globals.SwapBuffers(m_hDC);
        }

        public void keyboardUp(int key)
        {
        }

        public void keyboardDown(int key)
        {
            // Only key code 167 has an effect; every other key is ignored.
            if (key == 167)
            {
                wireframe = !wireframe;
            }
        }

        /// <summary>
        /// Must be called when a drag starts so that the first shiftCam step measures from the
        /// press point and not from an earlier drag.
        /// </summary>
        public void mouseDownTranslate(int newX, int newY)
        {
            oldMolXtrans = newX/50.0f;
            oldMolYtrans = newY/50.0f;
        }

        public void scrollUpView()
        {
            // The step is taken only if the depth stays positive, e.g. 30 becomes 9.9 but 15 stays
            // 15.
            if (newCamZ - 20.1f > 0)
            {
                newCamZ -= 20.1f;
            }
            // zoomT is cleared whether or not the depth changed.
            zoomT = 0.0f;
        }

        public void scrollDownView()
        {
            // Growth only happens from a positive depth, so a depth of 0 or below is left as it
            // is.
            if (newCamZ > 0)
            {
                newCamZ += 20.1f;
            }
            zoomT = 0.0f;
        }

        public void motion(int x, int y)
        {
        }


        public void releaseSlabMode()
        {
            // 0.34906585039886591 rad is 20 degrees, half the 40-degree field of view; 1/tan of it
            // is about 2.7475, giving a far plane near 18002.75.
            double nearPlane = 1.0/Math.Tan(0.34906585039886591);
            // Uses the sizes last stored by ReSizeGLScene, cast to double so that 800 by 600 gives
            // 1.333 and not 1.
            var aspectRatio = Globals.ScreenWidth/(double) Globals.ScreenHeight;
           
            Globals.glMatrixMode(5889u);
            Globals.glLoadIdentity();
            Globals.gluPerspective(40.0, aspectRatio, nearPlane, nearPlane + 18000.0);
            // Unlike ReSizeGLScene, this ends by switching matrix mode and loading identity, which
            // clears any transform built before the call.
            Globals.glMatrixMode(5888u);
            Globals.glLoadIdentity();
        }

        public unsafe int calcMaxPossibleModes(ProgressBar ELNcalcProgBar)
        {
            int res = Globals.ElnCalcMaxPossibleModes(my_ELN_Model, ELNcalcProgBar);
            // The flag is set after the native call returns, whatever count it gave.
            Globals.runningELN = true;
            return res;
        }

        public unsafe void colourELNChains()
        {
            Globals.ElnColourChains(my_ELN_Model);
        }

        public unsafe void colourELNGroups()
        {
            Globals.ElnColourGroups(my_ELN_Model);
        }

        public void ReSizeGLScene(int width, int height)
        {
            Globals.ScreenWidth = width;
            Globals.ScreenHeight = height;
            // The lower edge is cp.Height minus the new height, so it is 0 when the two heights
            // match and the view lines up with the window's top otherwise.
            Globals.glViewport(0, cp.Height - height, width, height);
            Globals.SetCameraDimensions(width, height);
            var nearPlane = 1.0/Math.Tan(0.34906585039886591);
            Globals.glMatrixMode(5889u);
            Globals.glLoadIdentity();
            // Same projection as releaseSlabMode, but built from the passed size; the matrix mode
            // is left as set here.
            Globals.gluPerspective(40.0, width/(double) height, nearPlane, nearPlane + 18000.0);
        }

        public void setDiffuseLight(float newValue)
        {
            // The cast truncates toward zero, so 2.9 is stored as 2 and -1.5 as -1.
            ScaleFactor = (int) newValue;
        }
        
        public void toggleShadows(bool newShadows)
        {
            shadows = newShadows;
        }

        public void toggleWireframe()
        {
            wireframe = !wireframe;
        }

        public void toggleGrid()
        {
            showGrid = !showGrid;
        }

        public void toggleDualViewport()
        {
            multiview = !multiview;
        }

        public void setNewSphereSize(float newHapticRadius)
        {
            // Scaled by 10 and applied to all three axes equally, so 0.5 gives a radius of 5.
            var radius = newHapticRadius*10f;
            Globals.HapticRadiusZ = radius;
            Globals.HapticRadiusY = radius;
            Globals.HapticRadiusX = radius;
        }

        public void terminateFloodFillThread()
        {
        }

        public void hydroAction(bool newState)
        {
            hydrogens = newState;
        }

        public void waterAction(bool newState)
        {
            waters = newState;
        }

        public unsafe void removeAllResidues()
        {
             Globals.ElnRemoveAllResidues(my_ELN_Model);
        }

        public void toggleWorkspace(bool newState)
        {
            showWorkspace = newState;
        }

        public void toggleWorkspace()
        {
            showWorkspace = !showWorkspace;
        }

        public unsafe void setELNRenderingDataUp()
        {
            Globals.ElnSetRenderingDataUp(my_ELN_Model);
        }

        public unsafe void setBBColour(Vector3d colour)
        {
            Globals.ElnSetBackboneColour(my_ELN_Model, colour);
        }

        public void setTranslateVariable(bool newState)
        {
            hapticsTransformations = newState;
        }

        public void setLastFrameTime(int newTime)
        {
            lastFrameRate = newTime;
        }

        public unsafe bool checkEigenData()
        {
            return Globals.ElnCheckEigenData(my_ELN_Model);
        }

        public void setSlabMode(bool newState)
        {
            slabMode = newState;
        }

        public void setSlabAmount(float newAmount)
        {
            slabAmount = newAmount;
        }

        public void toggleBackboneColours()
        {
        }

        public void set3DMode(bool newState)
        {
            render3DMode = newState;
        }

        public bool getStereoSupport()
        {
            return stereoSupport;
        }

        public void showSelectedAtoms(bool newState)
        {
            showingSelected = newState;
        }

        public unsafe double getRMSingle(int mode)
        {
            return Globals.ElnGetRMSingle(my_ELN_Model, mode);
        }

        public unsafe void writeNewElasticNetworkData(ProgressBar ELNcalcProgBar)
        {
            Globals.ElnWriteNewElasticNetworkData(my_ELN_Model);
        }

        public unsafe void deselectAll()
        {
            Globals.ElnDeselectAll(my_ELN_Model);
        }

        public void toggleEyeSeperation()
        {
            // Negation swaps the sign, e.g. 0.3 becomes -0.3 and back; a separation of 0 stays 0.
            eyeSeperation = -eyeSeperation;
        }

        public void setEyeSeperation(float newSep)
        {
            eyeSeperation = newSep;
        }

        public void printC_Alpha()
        {
        }

        public unsafe void selectSliderAmount(int modeSelected)
        {
            Globals.ElnSelectSliderAmount(my_ELN_Model, modeSelected);
        }

        public unsafe void setElasticNetworkModeState(int newState)
        {
            Globals.ElnSetModeState(my_ELN_Model, newState);
        }

        public unsafe void setupSelectedELNemoModes()
        {
            Globals.ElnSetupSelectedModes(my_ELN_Model);
        }

        public unsafe void addEigenValueToELN(double newVal, int index)
        {
                Globals.ElnAddEigenValue(my_ELN_Model, newVal, index);
        }
        public unsafe void insertThreeN(int threeN)
        {
            Globals.ElnInsertThreeN(my_ELN_Model, threeN);
        }

        public unsafe double getRM(int amountOfModes)
        {
            return Globals.ElnGetRM(my_ELN_Model, amountOfModes);
        }

        public unsafe double getRTotal()
        {
            return Globals.ElnGetRTotal(my_ELN_Model);
        }

        public unsafe void createSpreadSheetDiagnostics()
        {
            Globals.ElnCreateSpreadSheetDiagnostics(my_ELN_Model);
        }

        public void renderSprings(bool newState)
        {
            amRenderingSprings = newState;
        }

        public unsafe void finalizeEigenValues(int amountRead)
        {
            Globals.ElnFinalizeEigenValues(my_ELN_Model, amountRead);
        }

        public unsafe void printISAS_DATA_(OutputStream* fout)
        {
        }

        public unsafe void printELN_DATA_(OutputStream* fout)
        {
            Globals.ElnPrintData(my_ELN_Model, fout);
        }

        public void shiftCam(int newX, int newY)
        {
            // Adds how far the mouse moved since the last call; pressing at x=100 (2.0) and moving
            // to 150 (3.0) gives xCam += -1.
            xCam += oldMolXtrans - newX/50.0f;
            // The y change is subtracted, so the same 100 to 150 move raises yCam by 1, the
            // opposite sign to x.
            yCam -= oldMolYtrans - newY/50.0f;

            // Stored so that the next call measures only the new movement and not the whole drag
            // again.
            oldMolXtrans = newX/50.0f;
            oldMolYtrans = newY/50.0f;
        }

        public void toggleRotateMode()
        {
            rotateMe = !rotateMe;
        }

        public unsafe void calculateY()
        {
            Globals.ElnCalculateY(my_ELN_Model);
        }

        public unsafe bool recieveELNFileNames(string[] theFiles)
        {
            var fileLoad = false;
            // Files are loaded in array order; the substring test matches ".hdv" or ".ppy"
            // anywhere in the path, case-sensitive, and names matching neither are skipped.
            for (var i = 0; i < theFiles.Length; i++)
            {
                if (theFiles[i].Contains(".hdv"))
                {
                    Globals.ElnLoadHdvFile(my_ELN_Model, theFiles[i]);
                    // Only an .hdv load counts toward success; every .hdv in the array is loaded,
                    // not just the first.
                    fileLoad = true;
                }
                else if (theFiles[i].Contains(".ppy"))
                {
                    Globals.ElnLoadPpyFile(my_ELN_Model, theFiles[i]);
                }
            }
            // Reached with no .hdv, including for an empty array; any .ppy files were still loaded
            // before the error is shown.
            if (!fileLoad)
            {
                MessageBox.Show(@"File Input Error, the HDV file is missing.", @"Elastic Network Setup Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }

        public unsafe void writePathFor_PPY_HDV(OutputStream* fout)
        {
        }

        public unsafe void writePathFor_HDV(OutputStream* fout)
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released here.
            if (disposing)
            {
                try
                {
                    // Each step sits in the finally of the one before, so a throw from any earlier
                    // release still lets every later handler and form be disposed; the order runs
                    // from resources and shaders out to the haptic error forms.
                    ReleaseResources();
                }
                finally
                {
                    try
                    {
                        phong_shader_handler.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            shader_handler.Dispose();
                        }
                        finally
                        {
                            try
                            {
                                spherePenError.Dispose();
                            }
                            finally
                            {
                                try
                                {
                                    velError.Dispose();
                                }
                                finally
                                {
                                    try
                                    {
                                        forceError.Dispose();
                                    }
                                    finally
                                    {
                                        hapticSlowError.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running for an object that has already been cleaned up.
            GC.SuppressFinalize(this);
        }
    }
}
