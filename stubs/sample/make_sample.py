#!/usr/bin/env python3
"""Writes sample.smc, a synthetic 512 KiB LoROM image (no game's data) for the program's start
and tests, and ExGraphics/ExGFX1A3.bin beside it. Each graphics file is 8 x 8 planar tiles whose
colour index at (x, y) of tile t is:
  slot 0x00, 3 bpp, 128 tiles: (x + y + t) % 8
  slot 0x80, 4 bpp, 64 tiles: (x // 2 + t) % 16
  slot 0x100, 4 bpp, 32 tiles: (4 * ring + t) % 16, ring = max(|2x - 7|, |2y - 7|) // 2
  ExGFX1A3.bin, uncompressed, 4 bpp, 16 tiles: 15 on a checkerboard of 2 x 2 squares, else 0
The slots hold it compressed in LZ2."""
import os


def planar(pixel, tiles, bpp):
    out = bytearray()
    for t in range(tiles):
        for pair in range(0, bpp, 2):
            for y in range(8):
                for plane in range(pair, min(pair + 2, bpp)):
                    out.append(sum(((pixel(t, x, y) >> plane) & 1) << (7 - x) for x in range(8)))
    return bytes(out)


def chunk(command, length, arguments):
    n = length - 1
    if n < 32:
        return bytes([command << 5 | n]) + arguments
    return bytes([0xE0 | command << 2 | n >> 8, n & 0xFF]) + arguments


def compress(data):
    """Greedy: runs of one byte (command 1), copies of earlier output (4), else literals (0)."""
    out, literal, i = bytearray(), bytearray(), 0
    while i <= len(data):
        run, best, source = 1, 0, 0
        while i + run < len(data) and run < 1024 and data[i + run] == data[i]:
            run += 1
        for start in range(i):
            n = 0
            while i + n < len(data) and n < 1024 and data[start + n] == data[i + n]:
                n += 1
            if n > best:
                best, source = n, start
        if i < len(data) and max(run, best) < 4 and len(literal) < 1024:
            literal.append(data[i])
            i += 1
            continue
        if literal:
            out += chunk(0, len(literal), bytes(literal))
            literal = bytearray()
        if i == len(data):
            return bytes(out) + b"\xff"
        if max(run, best) < 4:
            continue
        if run >= best:
            out += chunk(1, run, data[i:i + 1])
            i += run
        else:
            out += chunk(4, best, bytes([source >> 8, source & 0xFF]))
            i += best


def offset(address):
    return ((address >> 16) & 0x7F) * 0x8000 + (address & 0x7FFF)


def put_pointer(rom, at, address):
    rom[offset(at):offset(at) + 3] = address.to_bytes(3, "little")


rom = bytearray(0x80000)
ring = lambda x, y: max(abs(2 * x - 7), abs(2 * y - 7)) // 2
files = [
    (0x088000, planar(lambda t, x, y: (x + y + t) % 8, 128, 3)),
    (0x098000, planar(lambda t, x, y: (x // 2 + t) % 16, 64, 4)),
    (0x0A8000, planar(lambda t, x, y: (4 * ring(x, y) + t) % 16, 32, 4)),
]
for address, data in files:
    packed = compress(data)
    rom[offset(address):offset(address) + len(packed)] = packed
for n, byte in enumerate(files[0][0].to_bytes(3, "little")):
    rom[offset(0x00B992 + 0x32 * n)] = byte
put_pointer(rom, 0x0FF600, files[1][0])
put_pointer(rom, 0x0FF937, 0x0E8000)
put_pointer(rom, 0x0E8000, files[2][0])

here = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(here, "sample.smc"), "wb") as f:
    f.write(rom)
with open(os.path.join(here, "ExGraphics", "ExGFX1A3.bin"), "wb") as f:
    f.write(planar(lambda t, x, y: 15 * ((x // 2 + y // 2 + t) % 2), 16, 4))
