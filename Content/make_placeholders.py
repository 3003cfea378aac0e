#!/usr/bin/env python3
"""Writes the blank placeholder content and the content builder projects.

Run from anywhere: python3 Content/make_placeholders.py. It writes
  Content/Sounds/**.wav          a short silent WAV for every sound SoundManager.cs loads,
  content/**.png                 a small plain PNG for every texture the code loads (and for every
                                 image a picinfo.txt lists),
  content/Fonts/*.spritefont     FontVedana14/18/22/30 on DejaVu Sans,
  Content/Content.mgcb           built during dotnet build (MonoGame.Content.Builder.Task),
  Content/CaseTwins.mgcb         planet22/planet23, which the builder would merge with Planet22/Planet23.
Source paths mirror the output: Content/Sounds/X.wav -> bin/Content/Sounds/X.xnb and
content/X.png -> bin/content/X.xnb. Files are only rewritten when their bytes change.
"""
import glob, math, os, re, struct, zlib

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
HERE = os.path.join(ROOT, 'Content')

def write(rel, data):
    path = os.path.join(ROOT, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    if isinstance(data, str):
        data = data.encode('ascii')
    if not os.path.exists(path) or open(path, 'rb').read() != data:
        open(path, 'wb').write(data)

# ---- images -------------------------------------------------------------------------------------
CLEAR = (0, 0, 0, 0)
WHITE = (255, 255, 255, 255)
BLACK = (0, 0, 0, 255)

def png(w, h, px):
    raw = b''.join(b'\0' + bytes(c for x in range(w) for c in px(x, y)) for y in range(h))
    def chunk(t, d):
        return struct.pack('>I', len(d)) + t + d + struct.pack('>I', zlib.crc32(t + d))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0)) +
            chunk(b'IDAT', zlib.compress(raw, 9)) + chunk(b'IEND', b''))

def rgba(c):
    return c if len(c) == 4 else c + (255,)

def solid(c, w=4, h=4):
    return png(w, h, lambda x, y: rgba(c))

def dist(x, y, w, h):
    return math.hypot((x + 0.5) / w - 0.5, (y + 0.5) / h - 0.5) * 2   # 0 centre, 1 edge

def disc(c, w=16, h=16):
    return png(w, h, lambda x, y: rgba(c) if dist(x, y, w, h) <= 1 else CLEAR)

def ring(c, w=16, h=16):
    return png(w, h, lambda x, y: rgba(c) if 0.7 <= dist(x, y, w, h) <= 1 else CLEAR)

def frame(c, w=16, h=16):
    return png(w, h, lambda x, y: rgba(c) if x in (0, w - 1) or y in (0, h - 1) else CLEAR)

def blob(w=16, h=16):   # soft white particle, alpha falling to 0 at the edge
    return png(w, h, lambda x, y: (255, 255, 255, int(255 * max(0, 1 - dist(x, y, w, h)) ** 2)))

def arrow(c, w=16, h=16):   # triangle pointing to the top edge (an object's heading)
    return png(w, h, lambda x, y: rgba(c) if abs(x + 0.5 - w / 2) <= (y + 1) * w / (2 * h) else CLEAR)

# 5x7 capitals, one hex byte a row
GLYPHS = {'A': '0e11111f111111', 'B': '1e11111e11111e', 'C': '0e11101010110e', 'D': '1e11111111111e',
          'E': '1f10101e10101f', 'G': '0e11101711110e', 'H': '1111111f111111', 'I': '0e04040404040e',
          'L': '1010101010101f', 'M': '111b1515111111', 'N': '11191513111111', 'O': '0e11111111110e',
          'P': '1e11111e101010', 'R': '1e11111e141211', 'S': '0f10100e01011e', 'T': '1f040404040404',
          'U': '1111111111110e', 'V': '11111111110a04', 'W': '11111115151b11', 'X': '11110a040a1111',
          'Y': '11110a04040404', '1': '040c040404040e', '2': '0e11010204081f', '3': '1e01010e01011e'}

def ink(text, s, ox, oy):   # is (x, y) on a glyph of text drawn at scale s from (ox, oy)
    def on(x, y):
        gx, gy = (x - ox) // s, (y - oy) // s
        if 0 <= gy < 7 and 0 <= gx < len(text) * 6 and gx % 6 < 5:
            g = GLYPHS.get(text[gx // 6])
            return bool(g and int(g[gy * 2:gy * 2 + 2], 16) >> (4 - gx % 6) & 1)
        return False
    return on

def label(text, fg, bg, w=None, h=None, s=1, pad=2, shape=None):
    tw, th = len(text) * 6 * s - s, 7 * s
    w, h = w or tw + 2 * pad, h or th + 2 * pad
    on = ink(text, s, (w - tw) // 2, (h - th) // 2)
    def px(x, y):
        if on(x, y):
            return rgba(fg)
        if shape == 'disc' and dist(x, y, w, h) > 1 or shape == 'band' and not 2 <= y < h - 2:
            return CLEAR
        return rgba(bg)
    return png(w, h, px)

def wheel(c, w=380, h=220, s=2):   # CentralWheelPopup's outline, each choice at the end of its stick push
    texts = [('BUILD', 'right'), ('SHIPS', 'left'), ('INVENTIONS', 'top'), ('WEAPONS', 'bottom')]
    ons = []
    for text, side in texts:
        tw, th = len(text) * 6 * s - s, 7 * s
        ox = {'right': w - tw - 8, 'left': 8}.get(side, (w - tw) // 2)
        oy = {'top': 8, 'bottom': h - th - 8}.get(side, (h - th) // 2)
        ons.append(ink(text, s, ox, oy))
    def px(x, y):
        if any(on(x, y) for on in ons):
            return WHITE
        return rgba(c) if 0.97 <= dist(x, y, w, h) <= 1 else CLEAR
    return png(w, h, px)

DARK = (16, 24, 64)
GREEN, RED, BLUE, YELLOW = (40, 160, 40), (200, 40, 40), (40, 80, 200), (220, 180, 0)

TEXTURES = {
    # RelativityGame members (RelativityGame.ContentManager, root "content")
    'UI/Background': solid(WHITE), 'UI/DotImage': solid(WHITE), 'UI/White': solid(WHITE),
    'UI/BlackImage': solid(BLACK), 'FrontMenu/FrontEndBlank': solid(DARK, 16, 9),
    'FrontMenu/FrontEndBackground': solid(DARK, 16, 9),
    'FrontMenu/PressStart': label('PRESS START', WHITE, DARK, 128, 72),
    'Campaign/GalaxiesPic': solid((8, 8, 32), 16, 9), 'Campaign/FlagImage': solid(RED, 4, 8),
    'Campaign/YouAreHere': ring(WHITE, 32, 32),
    'UI/CentralWheel': wheel((100, 58, 250)), 'UI/SquishCentral': frame((80, 180, 60), 380, 220),
    'UI/ControllerPicture': solid((60, 60, 60), 16, 9), 'UI/CameraHud': frame(WHITE),
    'UI/MapCircle': disc(WHITE), 'UI/LaserImage': solid(WHITE), 'UI/LaunchArrowImage': arrow(WHITE),
    'UI/Icon0': arrow((200, 200, 200)), 'UI/Icon1': disc((255, 120, 40)), 'UI/Icon2': ring((60, 200, 220)),
    'UI/Icon3': ring((140, 100, 255)), 'UI/Icon4': frame(WHITE),
    'Buttons/AButtonS': label('A', WHITE, GREEN, 24, 24, 2, shape='disc'),
    'Buttons/BButtonS': label('B', WHITE, RED, 24, 24, 2, shape='disc'),
    'Buttons/XButtonS': label('X', WHITE, BLUE, 24, 24, 2, shape='disc'),
    'Buttons/YButtonS': label('Y', WHITE, YELLOW, 24, 24, 2, shape='disc'),
    'Buttons/StartButtonS': label('START', BLACK, (200, 200, 200), 33, 13),
    'Buttons/AMore': label('A MORE', GREEN, CLEAR, s=2, pad=5),
    'Buttons/YLess': label('Y LESS', YELLOW, CLEAR, s=2, pad=5),
    'Buttons/ALaunchButton': label('A LAUNCH', GREEN, CLEAR, s=2, pad=5),
    'Buttons/YAutoButton': label('Y AUTO', YELLOW, CLEAR, s=2, pad=5),
    # world objects (Object.LoadRelativityContent)
    'BlackHole': disc((40, 30, 60)), 'ships/bomb1': disc((255, 120, 40)), 'ships/wormhole1': ring((140, 100, 255)),
    # particles (TheGame.Content, root "")
    'content/particles/fire': blob(), 'content/particles/boosterfire': blob(), 'content/particles/sparkle': blob(),
}
for i in range(11):
    TEXTURES['Buildings/Building%d' % i] = solid(CLEAR)        # overlays drawn into one rect
for i, c in enumerate([RED, (220, 120, 40), YELLOW, (140, 200, 60), (40, 200, 60), (120, 60, 160)]):
    TEXTURES['UI/Happy%d' % i] = disc(c, 8, 8)
for i in range(4):                                             # sun0..3; 0 and x0 are insurance
    TEXTURES['sun%d' % i] = disc((255, 200 - 20 * i, 40 + 30 * i))
for i in range(5):
    TEXTURES['Planet1%d' % i] = disc((200 - 10 * i, 90 + 15 * i, 60))       # inner: rocky red
    TEXTURES['Planet3%d' % i] = disc((150 + 15 * i, 180 + 10 * i, 220))     # outer: icy
for i in range(9):
    TEXTURES['Planet2%d' % i] = disc((40 + 10 * i, 160 - 8 * i, 80 + 20 * i))  # habitable: green/blue
for i in range(1, 26):
    TEXTURES['ships/ship%d' % i] = arrow((120, 200, 255))
for i in range(1, 5):
    TEXTURES['ships/squishian%d' % i] = arrow((120, 220, 80))
for i in range(1, 7):
    TEXTURES['ships/squishianT%d' % i] = arrow((80, 180, 60))
for i in range(1, 10):
    TEXTURES['SpaceJunk/Junk%d' % i] = disc((130, 130, 130), 8, 8)
TWINS = {'planet22': TEXTURES['Planet22'], 'planet23': TEXTURES['Planet23']}

# front menu entries, as FrontEndScreen.cs loads them
src = open(os.path.join(ROOT, 'src', 'FrontEndScreen.cs')).read()
for name in re.findall(r'Load<Texture2D>\("(FrontMenu/\w+?)(?:Un)?Sel"\)', src):
    text = ' '.join(re.findall('[A-Z][a-z]*', name.split('/')[1])).upper()
    TEXTURES[name + 'Sel'] = label(text, WHITE, (40, 90, 200, 200), 112, 16, shape='band')   # drawn 455x65,
    TEXTURES[name + 'UnSel'] = label(text, (160, 160, 160), CLEAR, 112, 16)                 # 50 px apart

# slideshow pictures: every name each picinfo.txt lists
for info in glob.glob(os.path.join(ROOT, 'content', '**', 'picinfo.txt'), recursive=True):
    d = os.path.relpath(os.path.dirname(info), os.path.join(ROOT, 'content')).replace(os.sep, '/')
    lines = open(info).read().splitlines()
    for name in lines[1:1 + 2 * int(lines[0]):2]:
        pic = solid(BLACK, 16, 9) if 'FadeIn' in d else label(name.strip('_').upper(), WHITE, DARK, 64, 36)
        TEXTURES[d + '/' + name] = pic

def texpath(name):   # asset name -> source path under the repo
    return (name if name.startswith('content/') else 'content/' + name) + '.png'

for name, data in list(TEXTURES.items()) + list(TWINS.items()):
    write(texpath(name), data)

# ---- sounds: every name SoundManager.cs loads --------------------------------------------------
src = open(os.path.join(ROOT, 'src', 'SoundManager.cs')).read()
SOUNDS = re.findall(r'Load<SoundEffect>\("(Content/Sounds/[\w/]+)"\)', src)
samples = b'\0\0' * 1103                                     # 0.05 s of 16-bit mono silence
wav = (b'RIFF' + struct.pack('<I', 36 + len(samples)) + b'WAVEfmt ' +
       struct.pack('<IHHIIHH', 16, 1, 1, 22050, 44100, 2, 16) + b'data' + struct.pack('<I', len(samples)) + samples)
for name in SOUNDS:
    write(name + '.wav', wav)

# ---- fonts --------------------------------------------------------------------------------------
FONTS = []
for size in (14, 18, 22, 30):
    FONTS.append('content/Fonts/FontVedana%d' % size)
    write(FONTS[-1] + '.spritefont', '''<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>DejaVu Sans</FontName>
    <Size>%d</Size>
    <Spacing>0</Spacing>
    <UseKerning>true</UseKerning>
    <Style>Regular</Style>
    <DefaultCharacter>*</DefaultCharacter>
    <CharacterRegions>
      <CharacterRegion>
        <Start>&#32;</Start>
        <End>&#126;</End>
      </CharacterRegion>
    </CharacterRegions>
  </Asset>
</XnaContent>
''' % size)

# ---- content builder projects -------------------------------------------------------------------
def item(path):   # item relative to Content/, output path after ';'
    return '/build:%s;%s' % (os.path.relpath(os.path.join(ROOT, path), HERE).replace(os.sep, '/'), path)

HEAD = ['# Generated by make_placeholders.py. Item paths are relative to this folder; the path after',
        '# ";" is the output path under the bin folder (Content/... sounds, content/... the rest).',
        '/platform:DesktopGL', '/profile:Reach', '/compress:False', '']
TEX = ['/importer:TextureImporter', '/processor:TextureProcessor', '/processorParam:PremultiplyAlpha=False']
main = HEAD + ['/importer:WavImporter', '/processor:SoundEffectProcessor']
main += [item(n + '.wav') for n in SOUNDS] + [''] + TEX
main += [item(texpath(n)) for n in sorted(TEXTURES)] + ['']
main += ['/importer:FontDescriptionImporter', '/processor:FontDescriptionProcessor',
         '/processorParam:PremultiplyAlpha=False', '/processorParam:TextureFormat=Color']
main += [item(f + '.spritefont') for f in FONTS]
write('Content/Content.mgcb', '\n'.join(main) + '\n')
twins = HEAD[:2] + ['# Built apart because one project merges names that differ only in case.'] + HEAD[2:] + TEX
write('Content/CaseTwins.mgcb', '\n'.join(twins + [item(texpath(n)) for n in sorted(TWINS)]) + '\n')
