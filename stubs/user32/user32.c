/*
 * Stand-in for the Windows user32 calls that ConfigrationManager makes (and that the Unity
 * stand-in's Screen uses to resize its window), written from the project's own calls.
 * One window (its rect, minimized, maximized) and the desktop's work area.
 * Built by stubs/UnityEngine/UnityEngine.csproj into user32.dll.so.
 */
typedef struct { int left, top, right, bottom; } RECT;

#define SPI_SETWORKAREA 0x002F
#define SPI_GETWORKAREA 0x0030
#define SW_MAXIMIZE 3
#define SW_MINIMIZE 6

static RECT window = { 0, 0, 1280, 720 };
static RECT workArea = { 0, 0, 1920, 1040 };
static int iconic = 0;
static int zoomed = 0;

/* The one window of the player; 0 is no window. */
void *GetActiveWindow(void)
{
	return (void *)1;
}

int GetWindowRect(void *hWnd, RECT *rect)
{
	if (!hWnd || !rect) {
		return 0;
	}
	*rect = window;
	return 1;
}

int MoveWindow(void *hWnd, int x, int y, int width, int height, int repaint)
{
	if (!hWnd) {
		return 0;
	}
	window.left = x;
	window.top = y;
	window.right = x + width;
	window.bottom = y + height;
	return 1;
}

int IsZoomed(void *hWnd)
{
	return hWnd && zoomed;
}

int IsIconic(void *hWnd)
{
	return hWnd && iconic;
}

/* SW_MINIMIZE, SW_MAXIMIZE or any other (restore); returns whether the window was visible before. */
int ShowWindow(void *hWnd, int cmd)
{
	if (!hWnd) {
		return 0;
	}
	iconic = cmd == SW_MINIMIZE;
	zoomed = cmd == SW_MAXIMIZE;
	return 1;
}

/* Only the work area: SPI_GETWORKAREA reads it, SPI_SETWORKAREA sets it. */
int SystemParametersInfo(unsigned int action, unsigned int param, RECT *rect, unsigned int winIni)
{
	if (!rect) {
		return 0;
	}
	if (action == SPI_GETWORKAREA) {
		*rect = workArea;
		return 1;
	}
	if (action == SPI_SETWORKAREA) {
		workArea = *rect;
		return 1;
	}
	return 0;
}
