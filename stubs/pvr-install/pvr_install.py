#!/usr/bin/env python3
"""Stand-in for a PVR install: the host's folders, config.xml, SQLite database and registry entry.

  pvr_install.py create DIR             lay out an install in DIR and register it in Mono's registry
  pvr_install.py add DIR FILE [options] add a recording (FILE is created empty if missing)

The registry entry is HKLM\\SOFTWARE\\devnz "GBPVR InstallDir" and "GBPVR DataDir", written where
Mono's Registry.LocalMachine reads it (/etc/mono/registry, so it needs root).
"""
import argparse, os, sqlite3, sys
from xml.sax.saxutils import escape

SCHEMA = """
CREATE TABLE IF NOT EXISTS Channel (
  oid INTEGER PRIMARY KEY, channel_number INTEGER, display_name TEXT);
CREATE TABLE IF NOT EXISTS Programme (
  oid INTEGER PRIMARY KEY, name TEXT, sub_title TEXT, start_time DATETIME, unique_identifier TEXT);
CREATE TABLE IF NOT EXISTS Recording_Schedule (
  oid INTEGER PRIMARY KEY, programme_oid INTEGER, manual_channel_oid INTEGER, filename TEXT, status INTEGER);
"""

CONFIG = """<?xml version="1.0" encoding="utf-8"?>
<settings>
  <LoggingLevel>Debug</LoggingLevel>
  <ClientMode>false</ClientMode>
  <ClientRemoteDirectory>{install}</ClientRemoteDirectory>
  <DatabaseConnectionString>Data Source=.\\gbpvr.db3</DatabaseConnectionString>
  <SystemSoundsDirectory>{install}sounds</SystemSoundsDirectory>
  <RootSkinDirectory>\\skin\\</RootSkinDirectory>
  <ActiveSkin>blue</ActiveSkin>
  <PluginSettings />
</settings>
"""


def create(install):
    install = os.path.abspath(install) + "/"
    for sub in ("logs", "media/art", "Plugins/common", "sounds"):
        os.makedirs(install + sub, exist_ok=True)
    with open(install + "config.xml", "w") as f:
        f.write(CONFIG.format(install=escape(install)))
    with sqlite3.connect(install + "gbpvr.db3") as db:
        db.executescript(SCHEMA)
    key = os.path.join("/etc/mono/registry", "LocalMachine", "software", "devnz")
    os.makedirs(key, exist_ok=True)
    with open(os.path.join(key, "values.xml"), "w") as f:
        f.write('<values><value name="GBPVR INSTALLDIR" type="string">%s</value>'
                '<value name="GBPVR DATADIR" type="string">%s</value></values>\n'
                % (escape(install), escape(install)))
    print(install)


def add(install, filename, title, episode, start, channel, channel_name, status, uid):
    filename = os.path.abspath(filename)
    if not os.path.exists(filename):
        os.makedirs(os.path.dirname(filename), exist_ok=True)
        open(filename, "wb").close()
    with sqlite3.connect(os.path.join(install, "gbpvr.db3")) as db:
        row = db.execute("SELECT oid FROM Channel WHERE channel_number=?", (channel,)).fetchone()
        channel_oid = row[0] if row else db.execute(
            "INSERT INTO Channel (channel_number, display_name) VALUES (?, ?)", (channel, channel_name)).lastrowid
        programme_oid = db.execute(
            "INSERT INTO Programme (name, sub_title, start_time, unique_identifier) VALUES (?, ?, ?, ?)",
            (title, episode, start, uid)).lastrowid
        db.execute("INSERT INTO Recording_Schedule (programme_oid, manual_channel_oid, filename, status) "
                   "VALUES (?, ?, ?, ?)", (programme_oid, channel_oid, filename, status))
    print(filename)


def main(argv):
    p = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    sub = p.add_subparsers(dest="cmd", required=True)
    c = sub.add_parser("create")
    c.add_argument("dir")
    a = sub.add_parser("add")
    a.add_argument("dir")
    a.add_argument("file")
    a.add_argument("--title", default="Show")
    a.add_argument("--episode", default="")
    a.add_argument("--start", default="2026-01-05 20:30:00")
    a.add_argument("--channel", type=int, default=1)
    a.add_argument("--channel-name", default="Channel One")
    a.add_argument("--status", type=int, default=2)
    a.add_argument("--uid", default="EP0001")
    args = p.parse_args(argv)
    if args.cmd == "create":
        create(args.dir)
    else:
        add(args.dir, args.file, args.title, args.episode, args.start, args.channel,
            args.channel_name, args.status, args.uid)


if __name__ == "__main__":
    main(sys.argv[1:])
