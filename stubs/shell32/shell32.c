/* Stand-in for shell32.dll's SHGetFileInfo, which Mono lacks: ProcsG.IconFromFileName in Tw.Core (mapped
   by Tw.Core.dll.config) asks it for the icon of a file extension (SHGFI_ICON with
   SHGFI_USEFILEATTRIBUTES, so no file needs to exist). This machine keeps no icons of file types for
   Windows programs, so each extension gets what Windows gives for an extension that no program has
   registered: the icon of a plain document, 16x16 with SHGFI_SMALLICON, else 32x32. Under Mono an HICON
   is a libgdiplus bitmap (Icon.FromHandle reads it with GdipCreateBitmapFromHICON), so the icon is
   drawn into one and handed out through GdipCreateHICONFromBitmap; user32's DestroyIcon frees it.
   Without SHGFI_ICON it answers "nothing there" (0). */
#include <stdint.h>

typedef struct {
	void *hIcon;
	intptr_t iIcon;
	unsigned int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
int GdipCreateHICONFromBitmap(void *bitmap, void **hicon);
int GdipDisposeImage(void *image);

#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1

uintptr_t SHGetFileInfo(const char *path, unsigned int attributes, SHFILEINFO *psfi, unsigned int cb, unsigned int flags)
{
	uint32_t px[32 * 32];
	int n = (flags & SHGFI_SMALLICON) ? 16 : 32, fold = n / 4, l = n / 8, r = n - 1 - n / 8, x, y;
	void *bmp = 0;

	if (!(flags & SHGFI_ICON))
		return 0;
	/* white sheet with a black outline and its upper right corner folded down */
	for (y = 0; y < n; y++)
		for (x = 0; x < n; x++)
		{
			uint32_t c = 0; /* transparent */
			if (x >= l && x <= r && x - (r - fold) <= y)
				c = (x == l || x == r || y == 0 || y == n - 1 || x - (r - fold) == y || (x == r - fold && y <= fold) || (y == fold && x >= r - fold)) ? 0xFF000000 : 0xFFFFFFFF;
			px[y * n + x] = c;
		}
	if (GdipCreateBitmapFromScan0(n, n, n * 4, 0x26200A /* PixelFormat32bppARGB */, (unsigned char *)px, &bmp))
		return 0;
	psfi->hIcon = 0;
	GdipCreateHICONFromBitmap(bmp, &psfi->hIcon); /* a copy of the pixels */
	GdipDisposeImage(bmp);
	psfi->iIcon = 0;
	return psfi->hIcon != 0;
}
