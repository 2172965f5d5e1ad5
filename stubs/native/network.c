/* Stand-in for Windows sensapi.dll (IsNetworkAlive) and wininet.dll (InternetGetConnectedState), as
   NetworkConnection.IsConnected calls them; built as libsensapi.so and libwininet.so. Both answer from this
   machine's interfaces: one that is up, not loopback and has an address counts as a LAN connection. */
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>
#include <stdint.h>

#define NETWORK_ALIVE_LAN 1
#define INTERNET_CONNECTION_LAN 2

static int lan_up(void)
{
    struct ifaddrs *list, *ifa;
    int alive = 0;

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
    errno = 0;
    return alive;
}

int IsNetworkAlive(int *flags)
{
    int alive = lan_up();
    *flags = alive ? NETWORK_ALIVE_LAN : 0;
    return alive;
}

int InternetGetConnectedState(intptr_t *flags, int reserved)
{
    int alive = lan_up();
    *flags = alive ? INTERNET_CONNECTION_LAN : 0;
    return alive;
}
