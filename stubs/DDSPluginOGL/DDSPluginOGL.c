/* Stand-in for the native DDSPluginOGL library: reads the header of a DDS file (width, height and
 * DXT kind) and remembers it for the GetLastDDS_* queries. No texture is uploaded: there is no GL
 * context here, and the texture handle is not touched. */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

static int lastWidth = 0;
static int lastHeight = 0;
static int lastDxtVersion = 0;

static uint32_t le32(const unsigned char *p) {
	return (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
}

/* Reads "DDS " + the 124-byte header: height at 12, width at 16, the pixel format's FourCC at 84.
 * A file that cannot be read, or is not a DDS file, leaves the previous values in place. */
void LoadDDSNoMipMap(const char *imagePath, void *texture) {
	unsigned char header[128];
	FILE *f;
	(void)texture;
	if (imagePath == NULL) return;
	f = fopen(imagePath, "rb");
	if (f == NULL) return;
	if (fread(header, 1, sizeof header, f) == sizeof header && memcmp(header, "DDS ", 4) == 0) {
		lastHeight = (int)le32(header + 12);
		lastWidth = (int)le32(header + 16);
		if (memcmp(header + 84, "DXT", 3) == 0 && header[87] >= '1' && header[87] <= '5')
			lastDxtVersion = header[87] - '0';
		else
			lastDxtVersion = 0;
	}
	fclose(f);
}

int GetLastDDS_height(void) { return lastHeight; }
int GetLastDDS_width(void) { return lastWidth; }
int GetLastDDS_DXT_VERSION(void) { return lastDxtVersion; }
