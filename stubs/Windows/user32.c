/* Stand-in for Windows' user32 PostMessage (MWWINAPI), built by gcc into libuser32.so. There is no
   window system here: the message is accepted and dropped. */
int PostMessage(void *hwnd, int message, void *wParam, void *lParam)
{
    return 1;
}
