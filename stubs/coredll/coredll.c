/*
 * Plain stand-in for coredll.dll, the device's system library, which a desktop doesn't have.
 * ShellExecuteEx records the program and the parameters it is handed, and starts nothing;
 * ChangeDisplaySettingsEx changes nothing and reports success. See the README.
 */
#include <stdint.h>
#include <stdio.h>

/* SHELLEXECUTEINFO as the program lays it out, in this process's pointer size. */
typedef struct {
	uint32_t cbSize;
	uint32_t fMask;
	void *hwnd;
	void *lpVerb;
	const uint16_t *lpFile;
	const uint16_t *lpParameters;
} ShellExecuteInfo;

static char last_file[1024];
static char last_parameters[4096];

/* UTF-16 in, UTF-8 out, up to the terminating null or the buffer's end. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
	size_t n = 0;
	for (; in != NULL && *in != 0; in++) {
		uint32_t c = *in;
		if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) {
			c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
		}
		char bytes[4];
		size_t len;
		if (c < 0x80) { bytes[0] = (char)c; len = 1; }
		else if (c < 0x800) { bytes[0] = (char)(0xC0 | c >> 6); bytes[1] = (char)(0x80 | (c & 0x3F)); len = 2; }
		else if (c < 0x10000) { bytes[0] = (char)(0xE0 | c >> 12); bytes[1] = (char)(0x80 | (c >> 6 & 0x3F)); bytes[2] = (char)(0x80 | (c & 0x3F)); len = 3; }
		else { bytes[0] = (char)(0xF0 | c >> 18); bytes[1] = (char)(0x80 | (c >> 12 & 0x3F)); bytes[2] = (char)(0x80 | (c >> 6 & 0x3F)); bytes[3] = (char)(0x80 | (c & 0x3F)); len = 4; }
		if (n + len >= size) break;
		for (size_t i = 0; i < len; i++) out[n++] = bytes[i];
	}
	out[n] = 0;
}

int ShellExecuteEx(ShellExecuteInfo *info)
{
	to_utf8(info->lpFile, last_file, sizeof last_file);
	to_utf8(info->lpParameters, last_parameters, sizeof last_parameters);
	fprintf(stderr, "coredll stand-in: ShellExecuteEx %s %s\n", last_file, last_parameters);
	return 1;
}

int ChangeDisplaySettingsEx(const uint16_t *device, void *mode, void *hwnd, int32_t flags, void *param)
{
	return 0; /* DISP_CHANGE_SUCCESSFUL */
}

/* What the last ShellExecuteEx was handed. */
const char *LastShellExecuteFile(void) { return last_file; }
const char *LastShellExecuteParameters(void) { return last_parameters; }
