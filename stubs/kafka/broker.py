#!/usr/bin/env python3
"""Stand-in for the Kafka broker (a real cluster can't be had here): one broker on loopback that
librdkafka (Debian's) works with.  Topics are created on use with one partition; messages are kept
in memory.  It answers the old, non-flexible versions of: ApiVersions (a newer request is answered
the way Kafka does, UNSUPPORTED_VERSION with the versions it has), Metadata, Produce, Fetch
(message sets v1), ListOffsets, FindCoordinator, JoinGroup, SyncGroup, Heartbeat, LeaveGroup,
OffsetCommit and OffsetFetch, with a group coordinator that rebalances when members join or leave.

usage: broker.py PORT
"""
import asyncio
import itertools
import struct
import sys
import time
import uuid
import zlib

HOST = "127.0.0.1"
NODE = 1
# api key: (min, max) version answered
VERSIONS = {0: (0, 2), 1: (0, 3), 2: (0, 1), 3: (0, 1), 8: (0, 2), 9: (0, 1), 10: (0, 0),
            11: (0, 1), 12: (0, 0), 13: (0, 0), 14: (0, 0), 18: (0, 0)}
UNSUPPORTED_VERSION, UNKNOWN_MEMBER_ID, REBALANCE_IN_PROGRESS, ILLEGAL_GENERATION = 35, 25, 27, 22


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, fmt):
        value = struct.unpack_from(fmt, self.data, self.pos)
        self.pos += struct.calcsize(fmt)
        return value[0]

    def int8(self): return self.take("!b")
    def int16(self): return self.take("!h")
    def int32(self): return self.take("!i")
    def int64(self): return self.take("!q")

    def string(self):
        n = self.int16()
        if n < 0:
            return None
        s = self.data[self.pos:self.pos + n].decode()
        self.pos += n
        return s

    def bytes(self):
        n = self.int32()
        if n < 0:
            return None
        b = self.data[self.pos:self.pos + n]
        self.pos += n
        return b

    def array(self, item):
        n = self.int32()
        return None if n < 0 else [item() for _ in range(n)]


def i16(v): return struct.pack("!h", v)
def i32(v): return struct.pack("!i", v)
def i64(v): return struct.pack("!q", v)
def string(s): return i16(-1) if s is None else i16(len(s.encode())) + s.encode()
def data(b): return i32(-1) if b is None else i32(len(b)) + b
def array(items, fn): return i32(len(items)) + b"".join(fn(x) for x in items)


class Topic:
    def __init__(self):
        self.messages = []  # (timestamp, key, value)
        self.changed = asyncio.Event()

    def append(self, timestamp, key, value):
        self.messages.append((timestamp, key, value))
        self.changed.set()
        self.changed = asyncio.Event()


def message_set(messages, start):
    """Encodes messages (offset >= start) as a message set v1 (magic 1)."""
    out = b""
    for offset, (timestamp, key, value) in enumerate(messages[start:], start):
        body = struct.pack("!bbq", 1, 0, timestamp) + data(key) + data(value)
        message = struct.pack("!I", zlib.crc32(body)) + body
        out += i64(offset) + i32(len(message)) + message
    return out


def read_message_set(raw):
    r, out = Reader(raw), []
    while r.pos + 12 <= len(raw):
        r.int64()
        size = r.int32()
        end = r.pos + size
        r.int32()  # crc
        magic, _attributes = r.int8(), r.int8()
        timestamp = r.int64() if magic >= 1 else int(time.time() * 1000)
        out.append((timestamp, r.bytes(), r.bytes()))
        r.pos = end
    return out


class Group:
    def __init__(self):
        self.generation = 0
        self.members = {}       # member id -> {"protocols": [(name, metadata)], "seen": time, "timeout": s}
        self.joining = {}       # member id -> future of its JoinGroup answer
        self.syncing = {}       # member id -> future of its SyncGroup answer
        self.assignments = {}
        self.leader = None
        self.stable = False
        self.rebalance = False
        self.offsets = {}       # (topic, partition) -> (offset, metadata)
        self.timer = None

    def expire(self):
        now = time.time()
        for member, info in list(self.members.items()):
            if member not in self.joining and now - info["seen"] > info["timeout"]:
                del self.members[member]
                self.rebalance = True

    def rebalance_done(self):
        if self.timer:
            self.timer.cancel()
            self.timer = None
        self.members = {m: i for m, i in self.members.items() if m in self.joining}
        self.generation += 1
        self.leader = next(iter(self.joining))
        protocol = self.members[self.leader]["protocols"][0][0]
        everyone = [(m, dict(self.members[m]["protocols"]).get(protocol, b"")) for m in self.members]
        for member, future in self.joining.items():
            future.set_result((self.generation, protocol, self.leader, member, everyone if member == self.leader else []))
        self.joining = {}
        self.assignments = {}
        self.stable = False
        self.rebalance = False

    def join(self, member, protocols, timeout):
        self.expire()
        self.rebalance = True
        self.members[member] = {"protocols": protocols, "seen": time.time(), "timeout": timeout}
        future = asyncio.get_running_loop().create_future()
        self.joining[member] = future
        if all(m in self.joining for m in self.members):
            self.rebalance_done()
        elif not self.timer:
            self.timer = asyncio.get_running_loop().call_later(min(timeout, 10), self.rebalance_done)
        return future

    def sync(self, generation, member, assignments):
        future = asyncio.get_running_loop().create_future()
        if generation != self.generation or member not in self.members:
            future.set_result((ILLEGAL_GENERATION, b""))
            return future
        self.syncing[member] = future
        if member == self.leader:
            self.assignments = dict(assignments)
            self.stable = True
        if self.stable:
            for m, f in self.syncing.items():
                f.set_result((0, self.assignments.get(m, b"")))
            self.syncing = {}
        return future

    def heartbeat(self, generation, member):
        if member not in self.members:
            return UNKNOWN_MEMBER_ID
        self.members[member]["seen"] = time.time()
        self.expire()
        if self.rebalance:
            return REBALANCE_IN_PROGRESS
        return 0 if generation == self.generation else ILLEGAL_GENERATION

    def leave(self, member):
        self.members.pop(member, None)
        self.rebalance = bool(self.members)


class Broker:
    def __init__(self, port):
        self.port = port
        self.topics = {}
        self.groups = {}

    def topic(self, name):
        if name not in self.topics:
            self.topics[name] = Topic()
        return self.topics[name]

    def group(self, name):
        return self.groups.setdefault(name, Group())

    async def handle(self, reader, writer):
        try:
            while True:
                size = struct.unpack("!i", await reader.readexactly(4))[0]
                r = Reader(await reader.readexactly(size))
                key, version, correlation = r.int16(), r.int16(), r.int32()
                if version > VERSIONS.get(key, (0, -1))[1]:
                    body = self.unsupported(key)
                else:
                    r.string()  # client id
                    body = await getattr(self, f"api_{key}")(r, version)
                    if body is None:  # produce without acks
                        continue
                writer.write(i32(len(body) + 4) + i32(correlation) + body)
                await writer.drain()
        except (asyncio.IncompleteReadError, ConnectionError):
            pass
        finally:
            writer.close()

    def unsupported(self, key):
        if key != 18:
            raise ConnectionError(f"api {key}: unsupported version")
        return i16(UNSUPPORTED_VERSION) + self.api_list()

    def api_list(self):
        return array(sorted(VERSIONS.items()), lambda kv: i16(kv[0]) + i16(kv[1][0]) + i16(kv[1][1]))

    async def api_18(self, r, v):  # ApiVersions
        return i16(0) + self.api_list()

    async def api_3(self, r, v):  # Metadata; named topics are created
        names = r.array(r.string)
        if names:
            for name in names:
                self.topic(name)
        names = names if names else list(self.topics)
        broker = i32(NODE) + string(HOST) + i32(self.port) + (string(None) if v >= 1 else b"")
        partition = i16(0) + i32(0) + i32(NODE) + array([NODE], i32) + array([NODE], i32)
        topics = array(names, lambda n: i16(0) + string(n) + (b"\0" if v >= 1 else b"") + array([0], lambda _: partition))
        return array([0], lambda _: broker) + (i32(NODE) if v >= 1 else b"") + topics

    async def api_0(self, r, v):  # Produce
        acks, _timeout = r.int16(), r.int32()
        answers = []
        for name, parts in r.array(lambda: (r.string(), r.array(lambda: (r.int32(), r.bytes())))):
            topic = self.topic(name)
            for partition, raw in parts:
                answers.append((name, partition, len(topic.messages)))
                for message in read_message_set(raw):
                    topic.append(*message)
        if acks == 0:
            return None
        body = array(answers, lambda a: string(a[0]) + array([a], lambda p: i32(p[1]) + i16(0) + i64(p[2]) + (i64(-1) if v >= 2 else b"")))
        return body + (i32(0) if v >= 1 else b"")

    async def api_1(self, r, v):  # Fetch (long poll up to max_wait)
        r.int32()
        max_wait, _min_bytes = r.int32(), r.int32()
        if v >= 3:
            r.int32()
        wanted = [(name, *p) for name, parts in r.array(lambda: (r.string(), r.array(lambda: (r.int32(), r.int64(), r.int32())))) for p in parts]
        if all(offset >= len(self.topic(name).messages) for name, _, offset, _ in wanted):
            waits = [asyncio.ensure_future(self.topic(name).changed.wait()) for name, *_ in wanted]
            await asyncio.wait(waits, timeout=max_wait / 1000)
            for w in waits:
                w.cancel()
        body = array(wanted, lambda w: string(w[0]) + array([w], lambda p: i32(p[1]) + i16(0)
                     + i64(len(self.topic(p[0]).messages)) + data(message_set(self.topic(p[0]).messages, p[2])[:max(p[3], 0) or None])))
        return (i32(0) if v >= 1 else b"") + body

    async def api_2(self, r, v):  # ListOffsets: -1 latest, -2 earliest
        r.int32()
        part = (lambda: (r.int32(), r.int64(), r.int32())) if v == 0 else (lambda: (r.int32(), r.int64()))
        answers = [(name, p[0], 0 if p[1] == -2 else len(self.topic(name).messages))
                   for name, parts in r.array(lambda: (r.string(), r.array(part))) for p in parts]
        if v == 0:
            part = lambda a: i32(a[1]) + i16(0) + array([a[2]], i64)
        else:
            part = lambda a: i32(a[1]) + i16(0) + i64(-1) + i64(a[2])
        return array(answers, lambda a: string(a[0]) + array([a], part))

    async def api_10(self, r, v):  # FindCoordinator: this broker
        return i16(0) + i32(NODE) + string(HOST) + i32(self.port)

    async def api_11(self, r, v):  # JoinGroup
        group, session = self.group(r.string()), r.int32()
        if v >= 1:
            r.int32()
        member, _type = r.string(), r.string()
        protocols = r.array(lambda: (r.string(), r.bytes()))
        member = member or f"member-{uuid.uuid4()}"
        generation, protocol, leader, member, everyone = await group.join(member, protocols, session / 1000)
        return i16(0) + i32(generation) + string(protocol) + string(leader) + string(member) + array(everyone, lambda m: string(m[0]) + data(m[1]))

    async def api_14(self, r, v):  # SyncGroup
        group, generation, member = self.group(r.string()), r.int32(), r.string()
        assignments = r.array(lambda: (r.string(), r.bytes()))
        error, assignment = await group.sync(generation, member, assignments)
        return i16(error) + data(assignment)

    async def api_12(self, r, v):  # Heartbeat
        group, generation, member = self.group(r.string()), r.int32(), r.string()
        return i16(group.heartbeat(generation, member))

    async def api_13(self, r, v):  # LeaveGroup
        self.group(r.string()).leave(r.string())
        return i16(0)

    async def api_8(self, r, v):  # OffsetCommit
        group = self.group(r.string())
        if v >= 1:
            r.int32(), r.string()
        if v >= 2:
            r.int64()
        def part():
            partition, offset = r.int32(), r.int64()
            if v == 1:
                r.int64()
            return partition, offset, r.string()
        answers = []
        for name, parts in r.array(lambda: (r.string(), r.array(part))):
            for partition, offset, metadata in parts:
                group.offsets[(name, partition)] = (offset, metadata)
                answers.append((name, partition))
        return array(answers, lambda a: string(a[0]) + array([a], lambda p: i32(p[1]) + i16(0)))

    async def api_9(self, r, v):  # OffsetFetch
        group = self.group(r.string())
        wanted = [(name, p) for name, parts in r.array(lambda: (r.string(), r.array(r.int32))) for p in parts]
        def part(w):
            offset, metadata = group.offsets.get(w, (-1, ""))
            return i32(w[1]) + i64(offset) + string(metadata) + i16(0)
        return array(wanted, lambda w: string(w[0]) + array([w], part))


async def main(port):
    broker = Broker(port)

    async def handle(reader, writer):
        await broker.handle(reader, writer)

    server = await asyncio.start_server(handle, HOST, port)
    async with server:
        await server.serve_forever()


if __name__ == "__main__":
    asyncio.run(main(int(sys.argv[1])))
