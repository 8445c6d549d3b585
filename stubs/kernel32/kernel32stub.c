/*
 * Stand-in for the Windows kernel32 functions the project imports (Win32Class, WaitEvent, MTimer,
 * CalnoNia.NativeMethods). Built by env.sh into libkernel32stub.so and mapped for kernel32.dll by
 * the dllmap that env.sh adds to the Mono configuration MONO_CONFIG names. Only the called
 * functions, with Windows' semantics: auto- and manual-reset events, WAIT_TIMEOUT, wait-all and
 * wait-any, and the SYSTEMTIME / FILETIME / TIME_ZONE_INFORMATION layouts that CalnoNia's
 * Common.cs declares.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define EVENT_MAGIC 0x45564e54

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct
{
    int32_t Bias;
    uint16_t StandardName[32];
    SYSTEMTIME StandardDate;
    int32_t StandardBias;
    uint16_t DaylightName[32];
    SYSTEMTIME DaylightDate;
    int32_t DaylightBias;
} TIME_ZONE_INFORMATION;

typedef struct { int magic; int manualReset; int signaled; } EVENT;

/* One lock and condition for all events: a wait on several events wakes on any change. */
static pthread_mutex_t eventLock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t eventChanged = PTHREAD_COND_INITIALIZER;
static __thread uint32_t lastError = 0;

uint32_t GetLastError(void) { return lastError; }

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* Mono marshals the StringBuilder of CharSet.Auto as UTF-8 here; size is in characters. */
int GetComputerName(char *buffer, uint32_t *size)
{
    char name[256];
    size_t len;
    if (gethostname(name, sizeof(name)) != 0) { lastError = 1; return 0; }
    name[sizeof(name) - 1] = 0;
    len = strlen(name);
    if (len + 1 > *size) { *size = (uint32_t)len + 1; lastError = 111; return 0; }
    memcpy(buffer, name, len + 1);
    *size = (uint32_t)len;
    return 1;
}

void *CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
    EVENT *e = calloc(1, sizeof(EVENT));
    e->magic = EVENT_MAGIC;
    e->manualReset = manualReset;
    e->signaled = initialState;
    return e;
}

static int IsEvent(EVENT *e) { return e != NULL && e->magic == EVENT_MAGIC; }

static void *Modify(EVENT *e, int signaled)
{
    if (!IsEvent(e)) { lastError = 6; return NULL; }
    pthread_mutex_lock(&eventLock);
    e->signaled = signaled;
    pthread_cond_broadcast(&eventChanged);
    pthread_mutex_unlock(&eventLock);
    return (void *)1;
}

void *SetEvent(EVENT *e) { return Modify(e, 1); }
void *ResetEvent(EVENT *e) { return Modify(e, 0); }

void *CloseHandle(EVENT *e)
{
    if (!IsEvent(e)) { lastError = 6; return NULL; }
    e->magic = 0;
    free(e);
    return (void *)1;
}

uint32_t WaitForMultipleObjects(uint32_t count, EVENT **handles, int waitAll, uint32_t timeout)
{
    struct timespec deadline;
    uint32_t i, result = WAIT_TIMEOUT;
    int rc = 0;

    for (i = 0; i < count; i++)
        if (!IsEvent(handles[i])) { lastError = 6; return WAIT_FAILED; }
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += timeout / 1000;
    deadline.tv_nsec += (long)(timeout % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) { deadline.tv_sec++; deadline.tv_nsec -= 1000000000; }

    pthread_mutex_lock(&eventLock);
    for (;;)
    {
        uint32_t set = 0, first = count;
        for (i = 0; i < count; i++)
            if (handles[i]->signaled) { set++; if (first == count) first = i; }
        if (waitAll ? set == count : set > 0)
        {
            /* Auto-reset events are released by the wait that took them. */
            for (i = 0; i < count; i++)
                if ((waitAll || i == first) && !handles[i]->manualReset) handles[i]->signaled = 0;
            result = WAIT_OBJECT_0 + (waitAll ? 0 : first);
            break;
        }
        if (rc == ETIMEDOUT || timeout == 0)
            break;
        if (timeout == INFINITE)
            pthread_cond_wait(&eventChanged, &eventLock);
        else
            rc = pthread_cond_timedwait(&eventChanged, &eventLock, &deadline);
    }
    pthread_mutex_unlock(&eventLock);
    return result;
}

uint32_t WaitForSingleObject(EVENT *handle, uint32_t timeout)
{
    return WaitForMultipleObjects(1, &handle, 1, timeout);
}

/* FILETIME counts 100 ns from 1601-01-01 UTC; 11644473600 s lie between it and 1970. */
#define EPOCH_DIFF 11644473600LL

int FileTimeToSystemTime(const FILETIME *ft, SYSTEMTIME *st)
{
    int64_t ticks = ((int64_t)ft->dwHighDateTime << 32) | ft->dwLowDateTime;
    time_t secs = (time_t)(ticks / 10000000 - EPOCH_DIFF);
    struct tm tm;
    if (ticks < 0 || gmtime_r(&secs, &tm) == NULL) { lastError = 87; return 0; }
    st->wYear = (uint16_t)(tm.tm_year + 1900);
    st->wMonth = (uint16_t)(tm.tm_mon + 1);
    st->wDayOfWeek = (uint16_t)tm.tm_wday;
    st->wDay = (uint16_t)tm.tm_mday;
    st->wHour = (uint16_t)tm.tm_hour;
    st->wMinute = (uint16_t)tm.tm_min;
    st->wSecond = (uint16_t)tm.tm_sec;
    st->wMilliseconds = (uint16_t)((ticks / 10000) % 1000);
    return 1;
}

static int64_t SystemTimeToTicks(const SYSTEMTIME *st)
{
    struct tm tm;
    memset(&tm, 0, sizeof(tm));
    tm.tm_year = st->wYear - 1900;
    tm.tm_mon = st->wMonth - 1;
    tm.tm_mday = st->wDay;
    tm.tm_hour = st->wHour;
    tm.tm_min = st->wMinute;
    tm.tm_sec = st->wSecond;
    return ((int64_t)timegm(&tm) + EPOCH_DIFF) * 10000000 + (int64_t)st->wMilliseconds * 10000;
}

int SystemTimeToFileTime(const SYSTEMTIME *st, FILETIME *ft)
{
    int64_t ticks;
    if (st->wMonth < 1 || st->wMonth > 12 || st->wDay < 1 || st->wDay > 31 || st->wHour > 23
        || st->wMinute > 59 || st->wSecond > 59 || st->wMilliseconds > 999) { lastError = 87; return 0; }
    ticks = SystemTimeToTicks(st);
    ft->dwLowDateTime = (uint32_t)(ticks & 0xFFFFFFFF);
    ft->dwHighDateTime = (uint32_t)(ticks >> 32);
    return 1;
}

/* The moment of a transition rule in the given year, in the local clock it is written in.
   wYear 0: the wDay'th (5 = last) wDayOfWeek of wMonth; otherwise an absolute date. */
static int64_t TransitionTicks(const SYSTEMTIME *rule, int year)
{
    SYSTEMTIME st = *rule;
    if (rule->wYear == 0)
    {
        struct tm tm;
        time_t t;
        int day, dim;
        memset(&tm, 0, sizeof(tm));
        tm.tm_year = year - 1900; tm.tm_mon = rule->wMonth - 1; tm.tm_mday = 1;
        t = timegm(&tm);
        gmtime_r(&t, &tm);
        day = 1 + (rule->wDayOfWeek - tm.tm_wday + 7) % 7 + 7 * (rule->wDay - 1);
        tm.tm_mon = rule->wMonth; tm.tm_mday = 0;             /* last day of the month */
        t = timegm(&tm);
        gmtime_r(&t, &tm);
        dim = tm.tm_mday;
        while (day > dim) day -= 7;
        st.wYear = (uint16_t)year;
        st.wDay = (uint16_t)day;
    }
    return SystemTimeToTicks(&st);
}

int SystemTimeToTzSpecificLocalTime(const TIME_ZONE_INFORMATION *tzi, const SYSTEMTIME *utc, SYSTEMTIME *local)
{
    const int64_t minute = 600000000LL;
    int64_t ticks = SystemTimeToTicks(utc), localTicks;
    int32_t bias = tzi->Bias + tzi->StandardBias;
    FILETIME ft;

    if (tzi->StandardDate.wMonth != 0 && tzi->DaylightDate.wMonth != 0)
    {
        /* Daylight starts at DaylightDate in standard time and ends at StandardDate in daylight time. */
        int64_t start = TransitionTicks(&tzi->DaylightDate, utc->wYear) + (int64_t)(tzi->Bias + tzi->StandardBias) * minute;
        int64_t end = TransitionTicks(&tzi->StandardDate, utc->wYear) + (int64_t)(tzi->Bias + tzi->DaylightBias) * minute;
        int inDaylight = start < end ? (ticks >= start && ticks < end) : (ticks >= start || ticks < end);
        if (inDaylight)
            bias = tzi->Bias + tzi->DaylightBias;
    }
    localTicks = ticks - (int64_t)bias * minute;
    ft.dwLowDateTime = (uint32_t)(localTicks & 0xFFFFFFFF);
    ft.dwHighDateTime = (uint32_t)(localTicks >> 32);
    return FileTimeToSystemTime(&ft, local);
}

static void ToWide(uint16_t *dst, const char *src)
{
    int i;
    for (i = 0; i < 31 && src[i]; i++) dst[i] = (uint8_t)src[i];
    dst[i] = 0;
}

/* The rule form of a local transition time: week of month (5 = last), weekday and time. */
static void RuleFrom(const struct tm *tm, SYSTEMTIME *rule)
{
    struct tm last = *tm;
    time_t t;
    last.tm_mon += 1; last.tm_mday = 0;                        /* last day of the month */
    t = timegm(&last);
    gmtime_r(&t, &last);
    memset(rule, 0, sizeof(*rule));
    rule->wMonth = (uint16_t)(tm->tm_mon + 1);
    rule->wDayOfWeek = (uint16_t)tm->tm_wday;
    rule->wDay = (uint16_t)(tm->tm_mday + 7 > last.tm_mday ? 5 : (tm->tm_mday - 1) / 7 + 1);
    rule->wHour = (uint16_t)tm->tm_hour;
    rule->wMinute = (uint16_t)tm->tm_min;
}

/*
 * The names of the machine's zone (TZ, else /etc/localtime) as the time-zone hive holds them:
 * make_tz_hive.py lists its zones in zones.txt of the MONO_REGISTRY_PATH folder, one a line as
 * "tzdata zone<TAB>standard name<TAB>daylight name". Returns 0 for a zone it does not list.
 */
static int WindowsZoneNames(char *std, char *dlt)
{
    char source[1024] = "", path[1100], line[800], zone[256], *id;
    const char *tz = getenv("TZ"), *dir = getenv("MONO_REGISTRY_PATH");
    ssize_t n;
    FILE *f;
    int found = 0;

    if (tz != NULL && *tz != 0)
        snprintf(source, sizeof(source), "%s", tz[0] == ':' ? tz + 1 : tz);
    else if ((n = readlink("/etc/localtime", source, sizeof(source) - 1)) > 0)
        source[n] = 0;
    id = strstr(source, "zoneinfo/");
    id = id != NULL ? id + 9 : source;
    if (*id == 0)
        id = "Etc/UTC";                                          /* no zone set: glibc's UTC */
    if (dir == NULL)
        return 0;
    snprintf(path, sizeof(path), "%s/zones.txt", dir);
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    while (!found && fgets(line, sizeof(line), f) != NULL)
        found = sscanf(line, "%255[^\t]\t%255[^\t]\t%255[^\r\n]", zone, std, dlt) == 3 && strcmp(zone, id) == 0;
    fclose(f);
    return found;
}

/*
 * The machine's zone from tzdata: biases and, where it has daylight time, this year's changes,
 * under the names the hive holds for it. Answers 2 in daylight time, 1 in standard time and 0 for a
 * zone without daylight time.
 */
uint32_t GetTimeZoneInformation(TIME_ZONE_INFORMATION *tzi)
{
    time_t now = time(NULL), start;
    struct tm tm, prev;
    long stdOff, dstOff = 0;
    int haveDst = 0;
    char std[256], dlt[256];

    memset(tzi, 0, sizeof(*tzi));
    tzset();
    localtime_r(&now, &tm);
    tm.tm_mon = 0; tm.tm_mday = 1; tm.tm_hour = 0; tm.tm_min = 0; tm.tm_sec = 0; tm.tm_isdst = -1;
    start = mktime(&tm);
    localtime_r(&start, &prev);
    stdOff = prev.tm_gmtoff;
    for (int h = 1; h <= 366 * 24; h++)
    {
        struct tm cur;
        time_t curTime = start + (time_t)h * 3600;
        localtime_r(&curTime, &cur);
        if (cur.tm_isdst != prev.tm_isdst)
        {
            /* Find the minute of the change and write it in the clock that ran before it. */
            struct tm changed, wall;
            time_t at = curTime - 3600, wallTime;
            do { at += 60; localtime_r(&at, &changed); } while (changed.tm_isdst == prev.tm_isdst);
            wallTime = at + prev.tm_gmtoff;
            gmtime_r(&wallTime, &wall);
            if (changed.tm_isdst) { RuleFrom(&wall, &tzi->DaylightDate); dstOff = changed.tm_gmtoff; stdOff = prev.tm_gmtoff; }
            else { RuleFrom(&wall, &tzi->StandardDate); dstOff = prev.tm_gmtoff; stdOff = changed.tm_gmtoff; }
            haveDst = 1;
        }
        prev = cur;
    }
    tzi->Bias = (int32_t)(-stdOff / 60);
    if (!WindowsZoneNames(std, dlt))
    {
        strcpy(std, tzname[0]);
        strcpy(dlt, tzname[1]);
    }
    ToWide(tzi->StandardName, std);
    ToWide(tzi->DaylightName, dlt);
    if (!haveDst)
        return 0;
    tzi->DaylightBias = (int32_t)(-(dstOff - stdOff) / 60);
    localtime_r(&now, &tm);
    return tm.tm_isdst > 0 ? 2 : 1;
}
