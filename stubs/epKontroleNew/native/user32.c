/* Stand-in of user32.dll for Mono on Linux: the two functions the library calls (the sort and
   filter component asks which window has the focus). There is no Windows desktop here, so no
   window is ever the foreground window. Built into libuser32.so by epKontroleNew.csproj. */
#include <stddef.h>

void *GetForegroundWindow(void) { return NULL; }

static int prazno(void *buf, int n)
{
    if (buf != NULL && n > 1) { ((char *)buf)[0] = 0; ((char *)buf)[1] = 0; }
    return 0;
}

int GetClassName(void *hwnd, void *buf, int n) { (void)hwnd; return prazno(buf, n); }
int GetClassNameA(void *hwnd, void *buf, int n) { (void)hwnd; return prazno(buf, n); }
int GetClassNameW(void *hwnd, void *buf, int n) { (void)hwnd; return prazno(buf, n); }
