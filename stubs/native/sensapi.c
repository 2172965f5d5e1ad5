/* Stand-in for Windows sensapi.dll: IsNetworkAlive, as NetworkConnection.IsConnected calls it.
   Answers from this machine's interfaces: one that is up, not loopback and has an address
   counts as a LAN connection. */
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define NETWORK_ALIVE_LAN 1

int IsNetworkAlive(int *flags)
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
        *flags = NETWORK_ALIVE_LAN;
    errno = 0;
    return alive;
}
