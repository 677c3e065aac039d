/* Stand-in for the window-menu calls of Windows' user32.dll that VCC102's Form1 makes: GetSystemMenu,
 * GetMenuItemCount, InsertMenu and CheckMenuItem. Mono on Linux has no user32 and draws no window menu;
 * this is built with gcc into libuser32.so beside VCC102.exe, which App.config maps user32.DLL to.
 * Each window has one menu, empty at first; items are found by their position. */
#include <stdlib.h>
#include <string.h>

#define MF_CHECKED 0x8
#define MAX_ITEMS 32

typedef struct item {
	int id;
	int checked;
	char text[64];
} item;

typedef struct menu {
	void *window;
	int count;
	item items[MAX_ITEMS];
	struct menu *next;
} menu;

static menu *menus;

menu *GetSystemMenu(void *window, int revert)
{
	menu *m;

	for (m = menus; m; m = m->next)
		if (m->window == window)
			return m;
	m = calloc(1, sizeof *m);
	m->window = window;
	m->next = menus;
	menus = m;
	return m;
}

int GetMenuItemCount(menu *m)
{
	return m->count;
}

int InsertMenu(menu *m, int position, int flags, int id, const char *text)
{
	int i;

	if (m->count == MAX_ITEMS)
		return 0;
	if (position < 0 || position > m->count)
		position = m->count;
	for (i = m->count++; i > position; i--)
		m->items[i] = m->items[i - 1];
	memset(&m->items[position], 0, sizeof m->items[position]);
	m->items[position].id = id;
	strncpy(m->items[position].text, text, sizeof m->items[position].text - 1);
	return 1;
}

/* Returns the item's previous state, MF_CHECKED or 0, or -1 when there is no such item */
int CheckMenuItem(menu *m, int position, int check)
{
	int previous;

	if (position < 0 || position >= m->count)
		return -1;
	previous = m->items[position].checked;
	m->items[position].checked = check & MF_CHECKED;
	return previous;
}
