/* Stand-in for the two Windows user32 calls the program's debug output makes: FindWindow looks
   a title up among the X display's top-level windows; SendMessage has no receiver here. */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static int has_title(Display *d, Window w, const char *title)
{
	char *name = NULL;
	XTextProperty tp;
	int found = 0;
	if (XFetchName(d, w, &name) && name) {
		found = strcmp(name, title) == 0;
		XFree(name);
	}
	if (!found && XGetTextProperty(d, w, &tp, XInternAtom(d, "_NET_WM_NAME", False)) && tp.value) {
		found = tp.nitems == strlen(title) && memcmp(tp.value, title, tp.nitems) == 0;
		XFree(tp.value);
	}
	return found;
}

static Window search(Display *d, Window parent, const char *title, int depth)
{
	Window root, par, *kids = NULL, hit = 0;
	unsigned int n = 0;
	if (!XQueryTree(d, parent, &root, &par, &kids, &n)) return 0;
	for (unsigned int i = 0; i < n && !hit; i++)
		if (has_title(d, kids[i], title)) hit = kids[i];
		else if (depth > 0) hit = search(d, kids[i], title, depth - 1);
	if (kids) XFree(kids);
	return hit;
}

int FindWindow(const char *className, const char *windowName)
{
	(void)className;
	if (!windowName) return 0;
	Display *d = XOpenDisplay(NULL);
	if (!d) return 0;
	Window w = search(d, DefaultRootWindow(d), windowName, 1);
	XCloseDisplay(d);
	return (int)w;
}

int SendMessage(int hWnd, int msg, int wParam, void *lParam)
{
	(void)hWnd; (void)msg; (void)wParam; (void)lParam;
	return 0;
}
