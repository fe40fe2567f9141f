/* Stand-in for the Windows user32, gdi32 and wgl calls that OpenGLForm makes, done over Xlib
   and GLX so that Mesa really renders into the view's window (under Mono a NativeWindow's handle
   is its X window id). The window's own visual is its one pixel format. */
#include <X11/Xlib.h>
#include <GL/glx.h>
#include <stdlib.h>
#include <string.h>

typedef struct { unsigned short nSize, nVersion; unsigned int dwFlags;
    unsigned char iPixelType, cColorBits, other[13], cDepthBits, cStencilBits, rest[3];
    unsigned int masks[3]; } PIXELFORMATDESCRIPTOR;
typedef struct { Window window; XVisualInfo *visual; } DC;

static Display *display;

/* Mono keeps the window inside an outer X window. */
static Window Outer(Window window) {
    Window root, parent, *children;
    unsigned int count;
    if (!display) display = XOpenDisplay(NULL);
    XQueryTree(display, window, &root, &parent, &children, &count);
    if (children) XFree(children);
    return parent;
}

DC *GetDC(Window window) {
    DC *dc = calloc(1, sizeof *dc);
    if (!display) display = XOpenDisplay(NULL);
    dc->window = window;
    return dc;
}

int ReleaseDC(Window window, DC *dc) {
    if (dc->visual) XFree(dc->visual);
    free(dc);
    return 1;
}

int ShowWindow(Window window, int command) {
    Window outer = Outer(window);
    XWindowAttributes attributes;
    XGetWindowAttributes(display, window, &attributes);
    if (command) { XMapWindow(display, outer); XMapWindow(display, window); }
    else XUnmapWindow(display, window);
    XSync(display, False);
    return attributes.map_state != IsUnmapped;
}

int DestroyWindow(Window window) {
    XDestroyWindow(display, Outer(window));
    XSync(display, False);
    return 1;
}

int ChoosePixelFormat(DC *dc, const PIXELFORMATDESCRIPTOR *wanted) {
    XWindowAttributes attributes;
    XVisualInfo template;
    int count;
    XGetWindowAttributes(display, dc->window, &attributes);
    template.visualid = XVisualIDFromVisual(attributes.visual);
    if (dc->visual) XFree(dc->visual);
    dc->visual = XGetVisualInfo(display, VisualIDMask, &template, &count);
    return dc->visual ? 1 : 0;
}

int SetPixelFormat(DC *dc, int format, const PIXELFORMATDESCRIPTOR *pfd) {
    return format == 1 && dc->visual;
}

static int Config(DC *dc, int attribute) {
    int value = 0;
    glXGetConfig(display, dc->visual, attribute, &value);
    return value;
}

/* Fills pfd with what the format grants; returns how many formats there are. */
int DescribePixelFormat(DC *dc, int format, unsigned int size, PIXELFORMATDESCRIPTOR *pfd) {
    if (pfd && format == 1 && dc->visual) {
        memset(pfd, 0, size);
        pfd->nSize = sizeof *pfd;
        pfd->nVersion = 1;
        pfd->dwFlags = 0x4 | 0x20 | (Config(dc, GLX_DOUBLEBUFFER) ? 0x1 : 0) | (Config(dc, GLX_STEREO) ? 0x2 : 0);
        pfd->cColorBits = Config(dc, GLX_BUFFER_SIZE);
        pfd->cDepthBits = Config(dc, GLX_DEPTH_SIZE);
        pfd->cStencilBits = Config(dc, GLX_STENCIL_SIZE);
    }
    return 1;
}

GLXContext wglCreateContext(DC *dc) { return glXCreateContext(display, dc->visual, NULL, True); }

int wglMakeCurrent(DC *dc, GLXContext context) {
    return glXMakeCurrent(display, dc ? dc->window : None, context);
}

int wglDeleteContext(GLXContext context) {
    glXDestroyContext(display, context);
    return 1;
}

int SwapBuffers(DC *dc) {
    glXSwapBuffers(display, dc->window);
    XSync(display, False);
    return 1;
}
