/* Stand-in for the Windows common-dialog library comdlg32: GetOpenFileName and
   GetSaveFileName ask for the file name on the terminal instead of showing a dialog. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define OFN_OVERWRITEPROMPT 0x2
#define OFN_FILEMUSTEXIST 0x1000

typedef struct {
	int lStructSize; void *hwndOwner; void *hInstance;
	char *lpstrFilter; char *lpstrCustomFilter; int nMaxCustFilter; int nFilterIndex;
	char *lpstrFile; int nMaxFile; char *lpstrFileTitle; int nMaxFileTitle;
	char *lpstrInitialDir; char *lpstrTitle; int Flags;
	short nFileOffset; short nFileExtension;
	char *lpstrDefExt; void *lCustData; void *lpfnHook; char *lpTemplateName;
} OPENFILENAME_;

static int read_line(char *buf, int size)
{
	if (!fgets(buf, size, stdin)) return 0;
	buf[strcspn(buf, "\r\n")] = 0;
	return 1;
}

static int ask(OPENFILENAME_ *ofn, const char *deftitle)
{
	char line[4096], path[8192];
	clearerr(stdin);	/* an earlier dialog may have ended at the end of the input */
	printf("%s\n", ofn->lpstrTitle ? ofn->lpstrTitle : deftitle);
	for (const char *f = ofn->lpstrFilter; f && *f; ) {
		const char *pat = f + strlen(f) + 1;
		printf("  %s (%s)\n", f, pat);
		if (!*pat) break;
		f = pat + strlen(pat) + 1;
	}
	if (ofn->lpstrInitialDir && *ofn->lpstrInitialDir) printf("Directory: %s\n", ofn->lpstrInitialDir);
	for (;;) {
		printf("File name (empty = Cancel): ");
		fflush(stdout);
		if (!read_line(line, sizeof line) || !*line) return 0;
		if (line[0] != '/' && ofn->lpstrInitialDir && *ofn->lpstrInitialDir)
			snprintf(path, sizeof path, "%s/%s", ofn->lpstrInitialDir, line);
		else
			snprintf(path, sizeof path, "%s", line);
		const char *base = strrchr(path, '/');
		base = base ? base + 1 : path;
		if (!strchr(base, '.') && ofn->lpstrDefExt && *ofn->lpstrDefExt)
			snprintf(path + strlen(path), sizeof path - strlen(path), ".%s", ofn->lpstrDefExt);
		int exists = access(path, F_OK) == 0;
		if ((ofn->Flags & OFN_FILEMUSTEXIST) && !exists) {
			printf("%s does not exist.\n", path);
			continue;
		}
		if ((ofn->Flags & OFN_OVERWRITEPROMPT) && exists) {
			printf("%s exists. Overwrite? (y/n): ", path);
			fflush(stdout);
			if (!read_line(line, sizeof line)) return 0;
			if (line[0] != 'y' && line[0] != 'Y') continue;
		}
		if (!ofn->lpstrFile || ofn->nMaxFile < 1) return 0;
		snprintf(ofn->lpstrFile, ofn->nMaxFile, "%s", path);
		char *slash = strrchr(ofn->lpstrFile, '/');
		char *name = slash ? slash + 1 : ofn->lpstrFile;
		char *dot = strrchr(name, '.');
		ofn->nFileOffset = (short)(name - ofn->lpstrFile);
		ofn->nFileExtension = (short)(dot ? dot + 1 - ofn->lpstrFile : (long)strlen(ofn->lpstrFile));
		return 1;
	}
}

int GetOpenFileName(OPENFILENAME_ *ofn) { return ask(ofn, "Open"); }
int GetSaveFileName(OPENFILENAME_ *ofn) { return ask(ofn, "Save As"); }
