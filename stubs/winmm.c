/* Stand-in for winmm.dll's waveOut calls, the sound card: Mono loads it as libwinmm.so for NAudio's WaveOutEvent.
   It plays each written buffer by appending its bytes to waveout.raw in the working folder, as they come,
   and marks the buffer done. A call on a handle that is not open answers MMSYSERR_INVALHANDLE. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct
{
    char *data;
    int32_t length, recorded;
    intptr_t user;
    int32_t flags, loops;
    intptr_t next, reserved;
} WaveHeader;

enum { WHDR_DONE = 1, WHDR_PREPARED = 2, WHDR_INQUEUE = 0x10, MMSYSERR_INVALHANDLE = 5 };

/* A handle points at its open flag, kept after the close so that a late call can be answered. */
#define CHECK(handle) if (!(handle) || !*(handle)) return MMSYSERR_INVALHANDLE

__attribute__((constructor)) static void start(void)
{
    fclose(fopen("waveout.raw", "wb"));
}

int waveOutOpen(int **handle, intptr_t device, void *format, intptr_t callback, intptr_t instance, int flags)
{
    *handle = malloc(sizeof(int));
    **handle = 1;
    return 0;
}

int waveOutPrepareHeader(int *handle, WaveHeader *header, int size)
{
    CHECK(handle);
    header->flags |= WHDR_PREPARED;
    return 0;
}

int waveOutUnprepareHeader(int *handle, WaveHeader *header, int size)
{
    CHECK(handle);
    header->flags &= ~WHDR_PREPARED;
    return 0;
}

int waveOutWrite(int *handle, WaveHeader *header, int size)
{
    CHECK(handle);
    FILE *card = fopen("waveout.raw", "ab");
    fwrite(header->data, 1, header->length, card);
    fclose(card);
    header->flags = (header->flags | WHDR_DONE) & ~WHDR_INQUEUE;
    return 0;
}

int waveOutPause(int *handle) { CHECK(handle); return 0; }

int waveOutRestart(int *handle) { CHECK(handle); return 0; }

int waveOutReset(int *handle) { CHECK(handle); return 0; }

int waveOutClose(int *handle)
{
    CHECK(handle);
    *handle = 0;
    return 0;
}
