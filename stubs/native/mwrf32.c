/* Stand-in for the Mingwah mwrf32.dll card reader: the functions ReadCard calls (rf_usbinit,
   rf_card, hex_a, rf_halt, rf_beep, rf_exit). The reader is plugged in while the environment
   variable LANRILIN_CARD_FILE names an existing file; the card on it is the 4-byte serial
   written in hex in that file, and an empty file means no card. */
#include <stdio.h>
#include <stdlib.h>

static FILE *open_reader(void)
{
    const char *path = getenv("LANRILIN_CARD_FILE");

    if (path == NULL || *path == '\0')
        return NULL;
    return fopen(path, "r");
}

int rf_usbinit(void)
{
    FILE *f = open_reader();

    if (f == NULL)
        return 0;
    fclose(f);
    return 1;
}

short rf_card(int icdev, int mode, unsigned char *snr)
{
    FILE *f = open_reader();
    unsigned int b[4];
    int n, i;

    if (f == NULL)
        return -1;
    n = fscanf(f, " %2x%2x%2x%2x", &b[0], &b[1], &b[2], &b[3]);
    fclose(f);
    if (n != 4)
        return 1;
    for (i = 0; i < 4; i++)
        snr[i] = (unsigned char)b[i];
    return 0;
}

short hex_a(const unsigned char *hex, char *asc, int len)
{
    static const char digits[] = "0123456789ABCDEF";
    int i;

    for (i = 0; i < len; i++)
    {
        asc[2 * i] = digits[hex[i] >> 4];
        asc[2 * i + 1] = digits[hex[i] & 0x0F];
    }
    return 0;
}

short rf_halt(int icdev)
{
    return 0;
}

short rf_beep(int icdev, int msec)
{
    return 0;
}

short rf_exit(int icdev)
{
    return 0;
}
