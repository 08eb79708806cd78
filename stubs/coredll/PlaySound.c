/* Stand-in for the Pocket PC's CoreDll.DLL: only PlaySound, as Sound.Play calls it with a sound
 * image in memory (SND_MEMORY). There is no sound device here, so it checks that the image is a
 * RIFF WAVE and answers as the device does (non-zero for played, 0 for failed) without playing it. */
#include <string.h>

#define SND_MEMORY 0x04

int PlaySound(const char *sound, void *module, int flags)
{
    (void)module;
    if (sound == NULL || !(flags & SND_MEMORY)) return 0;
    return memcmp(sound, "RIFF", 4) == 0 && memcmp(sound + 8, "WAVE", 4) == 0;
}
