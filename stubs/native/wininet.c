/* Stand-in for Windows wininet.dll: InternetGetConnectedState, as NetworkConnection.IsConnected
   calls it. Answers from this machine's interfaces: one that is up, not loopback and has an
   address counts as a LAN connection. */
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>
#include <stdint.h>

#define INTERNET_CONNECTION_LAN 2

int InternetGetConnectedState(intptr_t *flags, int reserved)
{
    struct ifaddrs *list, *ifa;
    int alive = 0;

    *flags = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
    {
        if (ifa->ifa_addr != NULL && (ifa->ifa_flags & IFF_UP) && !(ifa->ifa_flags & IFF_LOOPBACK))
        {
            alive = 1;
            break;
        }
    }
    freeifaddrs(list);
    if (alive)
        *flags = INTERNET_CONNECTION_LAN;
    errno = 0;
    return alive;
}
