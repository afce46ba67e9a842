/* Stand-in for wininet.dll's InternetGetConnectedState, which the PrideNix plug-in calls through
 * [DllImport("wininet.dll")] to check the PC's network before reconnecting its WebSocket.
 * Build: cc -shared -fPIC -o libwininet.so wininet.c
 * It answers 1 (Win32 TRUE, a 4-byte BOOL) when some network interface is up and running
 * (IFF_UP and IFF_RUNNING; loopback counts, since the service stand-in is on loopback), else 0.
 * The connection flags are always set to 0. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

int InternetGetConnectedState(int *lpdwFlags, int dwReserved)
{
    struct ifaddrs *list, *ifa;
    int connected = 0;

    (void)dwReserved;
    if (lpdwFlags != NULL)
        *lpdwFlags = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next) {
        if ((ifa->ifa_flags & IFF_UP) && (ifa->ifa_flags & IFF_RUNNING)) {
            connected = 1;
            break;
        }
    }
    freeifaddrs(list);
    return connected;
}
