"""
The board's state as the Windows tools' stand-ins see it: board/board.txt ("key;value" lines, the file the
board stand-in stubs/Board keeps) in the program's working folder: $RUN, else the nearest folder above the
tool's working folder that holds settings.txt.
"""
import os


def path():
    folder = os.environ.get('RUN') or os.getcwd()
    while not os.environ.get('RUN') and not os.path.exists(os.path.join(folder, 'settings.txt')) and os.path.dirname(folder) != folder:
        folder = os.path.dirname(folder)
    os.makedirs(os.path.join(folder, 'board'), exist_ok=True)
    return os.path.join(folder, 'board', 'board.txt')


def rows(file):
    return open(file).read().splitlines() if os.path.exists(file) else []


def load():
    return {r.split(';')[0]: r.split(';')[1] for r in rows(path()) if ';' in r and not r.startswith('#')}


def store(key, value):
    file = path()
    lines = [r for r in rows(file) if r.split(';')[0] != key] + ['%s;%s' % (key, value)]
    open(file, 'w').write('\n'.join(lines) + '\n')
