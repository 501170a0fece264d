/* Stand-in for user32.dll's keyboard: Mono loads it as libuser32.so.
   GetAsyncKeyState answers bit 0 (pressed since the last call) once after the host pressed that key. */
static short pressed[256];

short GetAsyncKeyState(int vKey)
{
    short state = pressed[vKey & 255];
    pressed[vKey & 255] = 0;
    return state;
}

void PressKey(int vKey)
{
    pressed[vKey & 255] = 1;
}
