/* Stand-in for TF2KAPI, the native library of the TF2000 ultrasonic range sensor (a device the machines lack).
 * It exports the calls 006 TF2000Device and ProximitySensor make: one sensor, connected on USBConnect, whose range
 * the test sets with StandInSetRange (an object at currRange cm, inRange 1 while within the configured range). */
#include <stdint.h>
#include <string.h>

typedef struct { int16_t CurrRange, InRange, InRangePend, OutRangePend, pad4, pad5, pad6, pad7; } RangeInfo;
typedef struct { int16_t LEDFlags, PingRate, Reserved1, MinDist, MaxDist, ORDBTm, IRDBTm, StartDly; } SonarParameters;

static volatile int connected;
static volatile int64_t lastError;
static RangeInfo range;
static SonarParameters sonar;

int USBConnect(int64_t *deviceId) { connected = 1; *deviceId = 2000; return 1; }
int HaltKBSends(int halt) { (void)halt; return connected; }
int USBDisconnect(void) { connected = 0; return 1; }
int64_t GetLastLibErr(void) { return lastError; }
int GetLibVersion(int16_t *major, int16_t *minor, int16_t *build) { *major = 1; *minor = 0; *build = 0; return 1; }

int GetObjRangeInfo(RangeInfo *info)
{
	if (!connected) { lastError = 1; memset(info, 0, sizeof *info); return 0; }
	*info = range;
	return 1;
}

int GetSonarParms(SonarParameters *p) { *p = sonar; return connected; }
int SetSonarParms(const SonarParameters *p) { sonar = *p; return connected; }

void StandInSetRange(int16_t inRange, int16_t currRange) { range.InRange = inRange; range.CurrRange = currRange; }
