#!/usr/bin/env python3
"""Stand-in for the Windows time-zone keys of the registry, which TimeZoneInformation reads.

Mono keeps the registry in files under the folder that MONO_REGISTRY_PATH names. This script writes
SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Time Zones\\<zone> there for the Windows zones listed
below, from the machine's tzdata: Display, Std, Dlt, Index (DWORD) and the 44-byte Tzi value
(Bias, StandardBias, DaylightBias, StandardDate, DaylightDate; the dates in Windows' rule form).
It also writes zones.txt there, a line a zone: tzdata zone, standard name and daylight name,
tab-separated, from which the kernel32 stand-in names the machine's zone.

Usage: make_tz_hive.py REGISTRY_FOLDER
"""
import base64, calendar, datetime, os, struct, sys
from xml.sax.saxutils import escape
from zoneinfo import ZoneInfo

# Windows zone name, index, tzdata zone, display text, standard name, daylight name
ZONES = [
    ('Pacific Standard Time', 4, 'America/Los_Angeles', 'Pacific Time (US & Canada)', 'Pacific Standard Time', 'Pacific Daylight Time'),
    ('Eastern Standard Time', 35, 'America/New_York', 'Eastern Time (US & Canada)', 'Eastern Standard Time', 'Eastern Daylight Time'),
    ('GMT Standard Time', 85, 'Europe/London', 'Dublin, Edinburgh, Lisbon, London', 'GMT Standard Time', 'GMT Daylight Time'),
    ('W. Europe Standard Time', 110, 'Europe/Berlin', 'Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna', 'W. Europe Standard Time', 'W. Europe Daylight Time'),
    ('Tokyo Standard Time', 235, 'Asia/Tokyo', 'Osaka, Sapporo, Tokyo', 'Tokyo Standard Time', 'Tokyo Daylight Time'),
    ('AUS Eastern Standard Time', 255, 'Australia/Sydney', 'Canberra, Melbourne, Sydney', 'AUS Eastern Standard Time', 'AUS Eastern Daylight Time'),
    ('UTC', -2147483568, 'Etc/UTC', 'Coordinated Universal Time', 'Coordinated Universal Time', 'Coordinated Universal Time'),
]


def offset_minutes(zone, utc):
    return int(utc.astimezone(zone).utcoffset().total_seconds() // 60)


def rule(wall):
    """SYSTEMTIME in rule form: wYear 0, wDay the week of the month (5 = last)."""
    last = calendar.monthrange(wall.year, wall.month)[1]
    week = 5 if wall.day + 7 > last else (wall.day - 1) // 7 + 1
    weekday = (wall.weekday() + 1) % 7
    return struct.pack('<8H', 0, wall.month, weekday, week, wall.hour, wall.minute, 0, 0)


def tzi(zone_name, year):
    zone = ZoneInfo(zone_name)
    start = datetime.datetime(year, 1, 1, tzinfo=datetime.timezone.utc)
    changes = []
    prev = offset_minutes(zone, start)
    for hour in range(1, 366 * 24):
        t = start + datetime.timedelta(hours=hour)
        cur = offset_minutes(zone, t)
        if cur != prev:
            changes.append((t, prev, cur))
        prev = cur
    if not changes:
        return struct.pack('<3i', -prev, 0, 0) + bytes(32)
    std = min(c[1] for c in changes)
    dst = max(c[1] for c in changes)
    std_date = dst_date = None
    for t, before, after in changes:
        wall = (t + datetime.timedelta(minutes=before)).replace(tzinfo=None)
        if after > before:
            dst_date = rule(wall)
        else:
            std_date = rule(wall)
    return struct.pack('<3i', -std, 0, -(dst - std)) + std_date + dst_date


def main(folder):
    year = datetime.date.today().year
    base = os.path.join(folder, 'LocalMachine', 'software', 'microsoft', 'windows nt', 'currentversion', 'time zones')
    for name, index, zone, display, std, dlt in ZONES:
        data = tzi(zone, year)
        bias = -struct.unpack('<i', data[:4])[0]
        text = '(UTC%s%02d:%02d) %s' % ('+' if bias >= 0 else '-', abs(bias) // 60, abs(bias) % 60, display)
        key = os.path.join(base, name.lower())
        os.makedirs(key, exist_ok=True)
        values = [('Display', 'string', escape(text)), ('Std', 'string', escape(std)), ('Dlt', 'string', escape(dlt)),
                  ('Index', 'int', str(index)), ('Tzi', 'bytearray', base64.b64encode(data).decode())]
        with open(os.path.join(key, 'values.xml'), 'w') as f:
            f.write('<values>\n')
            for value_name, kind, text_value in values:
                f.write('<value name="%s"\ntype="%s">%s</value>\n' % (value_name, kind, text_value))
            f.write('</values>\n')
    with open(os.path.join(folder, 'zones.txt'), 'w') as f:
        for name, index, zone, display, std, dlt in ZONES:
            f.write('%s\t%s\t%s\n' % (zone, std, dlt))


if __name__ == '__main__':
    main(sys.argv[1])
