#!/usr/bin/env python3
"""Writes the placeholder Content/ tree (shared/assets.md): flat-colour PNGs, .spritefont files,
Content.mgcb (textures and fonts, built by MonoGame's pipeline), hand-made MGFX effect .xnb files
(shared/notes/mgfx.md) and hand-made XACT .xgs/.xsb/.xwb files (shared/notes/xact.md).
Standard library only. Run from anywhere: python3 tools/make_content.py"""
import os, struct, zlib

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'Content')

def put(rel, data):
    path = os.path.join(ROOT, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb' if isinstance(data, bytes) else 'w') as f:
        f.write(data)

# ---- PNG (RGBA 8-bit) ----
def png(w, h, pixel):
    raw = b''.join(b'\0' + b''.join(bytes(pixel(x, y)) for x in range(w)) for y in range(h))
    chunk = lambda t, d: struct.pack('>I', len(d)) + t + d + struct.pack('>I', zlib.crc32(t + d))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(raw, 9)) + chunk(b'IEND', b''))

def flat(c):
    return lambda x, y: c

def frame(w, h, inset, thick, c, fill=(0, 0, 0, 0)):
    """A rectangular line `thick` px wide, `inset` px in from the edges; `fill` inside it."""
    def px(x, y):
        d = min(x, y, w - 1 - x, h - 1 - y) - inset
        return c if 0 <= d < thick else (fill if d >= thick else (0, 0, 0, 0))
    return px

# Orb atlas: 32 px cells on a 33 px pitch with 1 px gutters; columns = health 0..3, rows = element.
ORB_ROWS = [(140, 140, 160), (210, 80, 40), (50, 120, 210), (120, 200, 60),   # None Fire Water Acid
            (150, 105, 60), (230, 200, 60), (140, 50, 160)]                   # Quake Bomb Death
def orbs(x, y):
    col, row = (x - 1) // 33, (y - 1) // 33
    if (x - 1) % 33 == 32 or (y - 1) % 33 == 32 or x == 0 or y == 0:
        return (0, 0, 0, 0)
    f = 1.0 - 0.15 * col
    return tuple(int(v * f) for v in ORB_ROWS[row]) + (255,)

NEON = (170, 210, 235, 255)   # light, so the code's colour tints show
FULL = (1280, 720)
T = {  # folder/name: (width, height, pixel function)
    'Squares/bubbledeath0': (32, 32, flat((140, 50, 160, 255))),
    'Squares/bubbleglow': (36, 36, flat((255, 60, 40, 110))),          # drawn at -2,-2 round a square
    'Squares/bubblesolidwhite': (32, 32, flat((255, 255, 255, 255))),
    'Orbs/orbs4': (1 + 4 * 33, 1 + 7 * 33, orbs),
    'Animation/aciddrop': (16, 24, flat((120, 200, 60, 255))),
    'Animation/acidhitorb2': (32, 32, flat((120, 200, 60, 180))),
    'Animation/watercolumn3': (32, 1160, flat((60, 130, 220, 150))),   # cut as (0,579,32,580)
    'Animation/explosionfrag': (16, 16, flat((255, 210, 140, 255))),   # drawn into 16x16 rects
    'Misc/elementredout': (32, 32, flat((200, 0, 0, 140))),
    'Misc/goldbag': (32, 32, flat((200, 160, 40, 255))),
    'Misc/gameover2': (600, 400, flat((40, 20, 20, 220))),
    'Misc/elementaltitlenukeminusrain': (*FULL, flat((20, 24, 40, 255))),
    'Misc/titlehorizon3': (1280, 462, flat((30, 40, 55, 255))),        # drawn at y 258
    'Misc/acidrain': (*FULL, flat((90, 160, 60, 24))),
    'Misc/titlespherefront': (480, 370, flat((60, 80, 120, 120))),     # moved up to 800x350
    'Misc/ExitToMain': (256, 64, flat((60, 60, 80, 255))),
    'Misc/quitToDashboard2': (256, 64, flat((60, 60, 80, 255))),
    'Misc/versusbg': (*FULL, flat((28, 22, 40, 255))),
    'Misc/solobg': (*FULL, flat((22, 30, 40, 255))),
    'Misc/borderfield': (340, 591, frame(340, 591, 4, 3, NEON)),
    'Misc/borderqueue': (148, 248, frame(148, 248, 4, 3, NEON)),
    'Misc/borderelement': (150, 100, frame(150, 100, 4, 3, NEON)),
    'Misc/factory': (*FULL, flat((35, 30, 28, 255))),
    'Misc/lottaorbs': (*FULL, flat((30, 26, 44, 255))),
    'Misc/joinorb': (256, 256, flat((140, 140, 160, 200))),            # drawn at scale 0.3
    'Misc/popupTrans2': (150, 150, frame(150, 150, 8, 142, (10, 12, 20, 200))),  # nine-slice, 50 px
    'Misc/X': (160, 160, flat((220, 60, 60, 255))),                    # drawn at scale 0.125
    'Misc/neonborder2': (150, 150, frame(150, 150, 10, 4, NEON)),      # nine-slice, 50/42/26 px cuts
    'Misc/splashga': (370, 400, flat((70, 70, 90, 255))),              # drawn at x 455
    'Misc/splashgashine': (370, 400, flat((255, 255, 255, 40))),
    'Misc/evvidex_wav3': (64, 64, flat((50, 50, 60, 255))),
    'Misc/speakerboxes_1': (180, 200, flat((150, 40, 40, 255))),
    'Misc/speakerboxes_2': (180, 200, flat((60, 60, 70, 255))),
    'Misc/green': (8, 8, flat((60, 220, 60, 255))),                    # drawn into 50x50 rects
    'Misc/elementalorbsTitle': (780, 360, flat((80, 60, 140, 220))),   # drawn at scale 0.5
    'Misc/elementalorbsTitleghost': (780, 360, flat((80, 60, 140, 100))),
    'Misc/bleedTitleNoX': (780, 360, flat((80, 60, 140, 220))),
    'Misc/Xsmall': (64, 64, flat((220, 60, 60, 255))),
    'Misc/controls': (*FULL, flat((25, 25, 35, 255))),
    'Misc/neonShadow': (400, 32, flat((0, 0, 0, 140))),                # 232x32 and 400x32 viewports
    'Misc/Column20Death': (18, 600, flat((140, 50, 160, 255))),       # cut (0,0,18,<=540)
    'Misc/Column7': (13, 546, flat((200, 160, 40, 255))),              # cut (0,0,13,<=468)
    'Misc/Column5': (13, 550, flat((200, 160, 40, 255))),              # cut (0,0,13,<=440)
    'Effects/splash': (16, 16, flat((150, 200, 255, 200))),
    'Effects/explosion': (64, 64, flat((255, 140, 40, 255))),
    'Effects/noiseburst1': (64, 64, flat((128, 128, 128, 255))),
}
for i in range(1, 5):
    T['Animation/titlebombsmoke_%d' % i] = (128, 128, flat((110, 110, 110, 230 - 30 * i)))
for i in range(5):
    T['Animation/firelayer%d' % i] = (160, 64, flat((210, 90 + 15 * i, 30, 90)))  # x -119..-10
for i in range(1, 10):
    T['Animation/quakecloudB_%d' % i] = (400, 72, flat((150, 110, 70, 60 + 10 * i)))
# Gameplay's neon frames, each the size of the viewport it is drawn into at (0,0).
for n, (w, h) in {'neonborderfield': (340, 591), 'neonborderqueue1': (148, 82),
                  'neonborderqueue3': (148, 248), 'neonborderqueuewide': (200, 82),
                  'neonborderelement6': (150, 100), 'neonbordercomputer': (200, 74),
                  'neonbordertimelevelclears': (322, 70), 'neonbordertop2': (387, 22)}.items():
    T['Misc/' + n] = (w, h, frame(w, h, 3 if h < 30 else 4, 3, NEON))

FONTS = {'ModeNine14': (14, 'Regular'), 'ModeNine14Bold': (14, 'Bold'), 'ModeNine18': (18, 'Regular'),
         'ModeNine36': (36, 'Regular'), 'xboxSpriteFontExtra4': (64, 'Regular')}  # drawn at 0.4/0.18
FONT_XML = '''<?xml version="1.0" encoding="utf-8"?>
<!-- Placeholder over DejaVu Sans (fonts-dejavu-core). -->
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>DejaVu Sans</FontName> <Size>%d</Size> <Spacing>0</Spacing> <UseKerning>true</UseKerning>
    <Style>%s</Style> <DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions><CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion></CharacterRegions>
  </Asset>
</XnaContent>
'''

def mgcb():
    out = ['# Written by tools/make_content.py. Effects (.xnb) and Audio are hand-made, not built here.',
           '/outputDir:bin/$(Platform)', '/intermediateDir:obj/$(Platform)', '/platform:DesktopGL',
           '/config:', '/profile:Reach', '/compress:False', '']
    for rel in sorted(T):
        out += ['#begin Textures/%s.png' % rel, '/importer:TextureImporter', '/processor:TextureProcessor',
                '/processorParam:ColorKeyEnabled=False', '/processorParam:GenerateMipmaps=False',
                '/processorParam:PremultiplyAlpha=False', '/processorParam:ResizeToPowerOfTwo=False',
                '/processorParam:MakeSquare=False', '/processorParam:TextureFormat=Color',
                '/build:Textures/%s.png' % rel, '']
    for name in sorted(FONTS):
        out += ['#begin Textures/Fonts/%s.spritefont' % name, '/importer:FontDescriptionImporter',
                '/processor:FontDescriptionProcessor', '/processorParam:PremultiplyAlpha=True',
                '/processorParam:TextureFormat=Color', '/build:Textures/Fonts/%s.spritefont' % name, '']
    return '\n'.join(out)

# ---- MGFX effect .xnb (MonoGame 3.8.3 DesktopGL, MGFX version 10, OpenGL profile 0) ----
def s7(s):
    b, n, out = s.encode(), len(s.encode()), b''
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80]); n >>= 7
    return out + bytes([n]) + b

GLSL = '''#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
'''
P = {'float': (0, 3, 1, 1), 'vec4': (1, 3, 1, 4), 'tex2d': (3, 7, 0, 0)}  # class, type, rows, cols

def effect(params):
    body = struct.pack('<i', 0)                                  # no constant buffers
    body += struct.pack('<ib', 1, 0) + struct.pack('<i', len(GLSL)) + GLSL.encode('ascii')
    body += bytes([0, 0, 0])                                     # no samplers, cbuffers, attributes
    body += struct.pack('<i', len(params))
    for name, kind in params:
        cls, typ, rows, cols = P[kind]
        body += bytes([cls, typ]) + s7(name) + s7('') + struct.pack('<iBBii', 0, rows, cols, 0, 0)
        if typ == 3:
            body += struct.pack('<%df' % (rows * cols), *([0.0] * rows * cols))
    body += struct.pack('<i', 1) + s7('Technique1') + struct.pack('<ii', 0, 1)
    body += s7('Pass1') + struct.pack('<iii', 0, -1, 0) + bytes([0, 0, 0]) + b'MGFX'
    blob = b'MGFX' + bytes([10, 0]) + struct.pack('<I', zlib.crc32(body)) + body
    payload = (b'\x01' + s7('Microsoft.Xna.Framework.Content.EffectReader') + struct.pack('<i', 0)
               + b'\x00\x01' + struct.pack('<i', len(blob)) + blob)
    return b'XNBd\x05\x00' + struct.pack('<I', 10 + len(payload)) + payload

EFFECTS = {'shine': [('shinevar', 'float')], 'neon': [('lightColor', 'vec4')],
           'bulge': [('u2x', 'float'), ('u2w', 'float'), ('v2y', 'float'), ('v2h', 'float')],
           'effect1': [('fTimer', 'float'), ('splashTexture', 'tex2d')], 'red': [], 'acidburn': []}

# ---- XACT ----
def xgs():
    cats, vars_ = ['Global', 'Default', 'Music'], [('Music Volume', 1), ('Effects Volume', 1), ('Volume', 5)]
    names_c = b''.join(c.encode() + b'\0' for c in cats)
    names_v = b''.join(v.encode() + b'\0' for v, _ in vars_)
    cat_off = 77; var_off = cat_off + 10 * len(cats); cn_off = var_off + 13 * len(vars_)
    vn_off = cn_off + len(names_c)
    h = b'XGSF' + struct.pack('<HHHIIB', 45, 42, 0, 0, 0, 1)
    h += struct.pack('<HHHHHHH', len(cats), len(vars_), 0, 0, 0, 0, 0)
    h += struct.pack('<II4III', cat_off, var_off, 0, 0, 0, 0, cn_off, vn_off) + struct.pack('<III', 0, 0, 0)
    h += b''.join(struct.pack('<BHHBHBB', 0xFF, 0, 0, 0, 0xFFFF, 0xB4, 0x02) for _ in cats)
    h += b''.join(struct.pack('<Bfff', f, 100.0, 0.0, 100.0) for _, f in vars_)
    return h + names_c + names_v

def xsb(bank, wavebank, cues, category):
    names = b''.join(c.encode() + b'\0' for c in cues)
    wb_off = 74 + 64; cn_off = wb_off + 64; sc_off = cn_off + len(names); snd_off = sc_off + 5 * len(cues)
    h = b'SDBK' + struct.pack('<HHHIIB', 45, 43, 0, 0, 0, 1)
    h += struct.pack('<HHHHBHHH', len(cues), 0, 0, len(cues), 1, 1, len(names), 0)
    h += struct.pack('<III3II3I', sc_off, 0, cn_off, 0, 0, 0, wb_off, 0, 0, snd_off)
    h += bank.encode().ljust(64, b'\0') + wavebank.encode().ljust(64, b'\0') + names
    h += b''.join(struct.pack('<BI', 0x04, snd_off) for _ in cues)          # every cue: one sound
    return h + struct.pack('<BHBhBHHB', 0, category, 0xB4, 0, 0, 12, 0, 0)  # track 0 of bank 0

def xwb(name, seconds, rate=22050):
    n = int(rate * seconds) * 2                                  # mono 16-bit silence
    h = b'WBND' + struct.pack('<ii', 46, 44) + struct.pack('<10i', 52, 96, 148, 24, 0, 0, 0, 0, 172, n)
    h += struct.pack('<ii', 0, 1) + name.encode().ljust(64, b'\0') + struct.pack('<iiiiq', 24, 64, 4, 0, 0)
    fmt = 0 | 1 << 2 | rate << 5 | 2 << 23 | 1 << 31
    return h + struct.pack('<IIIIII', (n // 2) << 4, fmt, 0, n, 0, 0) + bytes(n)

MUSIC = ['LAY0R3D_NEW', 'morsegarbledairwaves_plusnoise'] + ['BaseLine%d' % i for i in range(1, 6)] + [
    'buildingbase', 'buildingbase2', 'heartbeat', 'wet', 'sonar', 'ghost', 'racketball']
MENU = ['MenuChange', 'JoinAdd', 'JoinLeave']
SOUNDS = ['sound70', 'greed', 'demented-sfxsource-7786', 'Boil-pd', 'Burn-pd', 'Explode-soundone',
          'Gust-soundtwo', 'QuakeRow', 'water-drop-pd']

if __name__ == '__main__':
    for rel, (w, h, px) in T.items():
        put('Textures/%s.png' % rel, png(w, h, px))
    for name, (size, style) in FONTS.items():
        put('Textures/Fonts/%s.spritefont' % name, FONT_XML % (size, style))
    put('Content.mgcb', mgcb())
    for name, params in EFFECTS.items():
        put('Textures/Effects/%s.xnb' % name, effect(params))
    put('Audio/DorteNia_Audio.xgs', xgs())
    for xsb_name, xwb_name, bank, cues, cat, secs in [('Music', 'Music', 'Music', MUSIC, 2, 0.5),
            ('MenuEffects', 'MenuEffects', 'MenuEffects', MENU, 1, 0.25),
            ('Sound Bank', 'Wave Bank', 'Wave Bank', SOUNDS, 1, 0.25)]:
        put('Audio/%s.xsb' % xsb_name, xsb(xsb_name, bank, cues, cat))
        put('Audio/%s.xwb' % xwb_name, xwb(bank, secs))
    print('wrote %d textures, %d fonts, %d effects, 7 XACT files under %s'
          % (len(T), len(FONTS), len(EFFECTS), os.path.normpath(ROOT)))
