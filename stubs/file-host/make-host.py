#!/usr/bin/env python3
"""File-host stand-in: builds the folder that nginx serves, from a small sample release.

usage: make-host.py DOFUS_EXE OUT_DIR

Each site below OUT_DIR is one state of the host, with PelvatraRetroClient/ and images/:
  release1, release2   two versions of the client (release2 changes one file and adds one)
  release2-nopacks     release2 without pack_manifest.json, so updates go file by file
  maintenance          release1 with PelvatraRetroClient/Maintenance present
  broken               release1 with a malformed data.info
  served               a link to the site that the start command uses (release1 at first)
Sizes, checksums, zips and manifests are computed from the release files.
"""
import hashlib
import json
import os
import random
import shutil
import sys
import zipfile

PORT = os.environ.get("FILE_HOST_PORT", "8089")
HERE = os.path.dirname(os.path.abspath(__file__))
INVITE = "https://discord.gg/pelvatra-sample"
NEWS = [
    ("news1.png", "Nouvelle saison ouverte", "New season open", "Nueva temporada abierta"),
    ("news2.png", "Tournoi ce week-end", "Tournament this weekend", "Torneo este fin de semana"),
    ("news3.png", "Maintenance terminée", "Maintenance over", "Mantenimiento terminado"),
]


def release_files(dofus_exe, version):
    rnd = random.Random(42)
    files = {
        "Dofus.exe": open(dofus_exe, "rb").read(),
        # Over 16 MiB, so that app.zip is fetched in more than one ranged part.
        "data/world.d2p": rnd.randbytes(18 * 1024 * 1024),
        "data/items.d2o": rnd.randbytes(30000),
        "data/maps/map0001.dlm": rnd.randbytes(40000),
        "lang/i18n_en.d2i": b"lang=en\nversion=1\n",
        "lang/i18n_fr.d2i": b"lang=fr\nversion=1\n",
    }
    if version == 2:
        files["lang/i18n_fr.d2i"] = b"lang=fr\nversion=2\n"
        files["data/maps/map0002.dlm"] = rnd.randbytes(25000)
    return files


def write_release(site, files, version):
    client = os.path.join(site, "PelvatraRetroClient")
    for rel, data in files.items():
        path = os.path.join(client, "app", rel)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(data)

    entries = ["%s=%d=%s" % (rel.replace("/", "\\"), len(data), hashlib.md5(data).hexdigest())
               for rel, data in sorted(files.items())]
    with open(os.path.join(client, "checksumMd5.ch"), "w") as f:
        f.write("|".join(entries))

    with zipfile.ZipFile(os.path.join(client, "app.zip"), "w", zipfile.ZIP_DEFLATED) as z:
        for rel, data in sorted(files.items()):
            z.writestr("app/" + rel, data)

    # One pack a folder of the release.
    packs = {}
    for rel in sorted(files):
        folder = os.path.dirname(rel)
        packs.setdefault((folder or "root").replace("/", "-") + ".zip", []).append(rel)
    os.makedirs(os.path.join(client, "packs"))
    manifest_packs, manifest_files = [], []
    for name, rels in packs.items():
        path = os.path.join(client, "packs", name)
        with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
            for rel in rels:
                z.writestr(rel, files[rel])
        data = open(path, "rb").read()
        manifest_packs.append({"Name": name, "Size": len(data), "Sha256": hashlib.sha256(data).hexdigest(), "Files": rels})
        manifest_files += [{"Path": rel, "Size": len(files[rel]), "Sha256": hashlib.sha256(files[rel]).hexdigest(), "Pack": name}
                           for rel in rels]
    manifest = {"Version": version, "CreatedUtc": "2026-01-01T00:00:00Z", "MaxPackSize": max(p["Size"] for p in manifest_packs),
                "TotalFiles": len(files), "TotalPacks": len(packs), "TotalSize": sum(map(len, files.values())),
                "Packs": manifest_packs, "Files": manifest_files}
    with open(os.path.join(client, "pack_manifest.json"), "w") as f:
        json.dump(manifest, f, indent=1)

    fields = [str(version), str(sum(map(len, files.values()))), INVITE]
    for i, (image, fr, en, es) in enumerate(NEWS, 1):
        fields += ["http://127.0.0.1:%s/news/%d" % (PORT, i), image, fr, en, es]
    with open(os.path.join(client, "data.info"), "w", encoding="utf-8") as f:
        f.write(",".join(fields) + "\r\n")

    shutil.copytree(os.path.join(HERE, "images"), os.path.join(site, "images"))


def link_site(out, name, base, skip=()):
    """A site made of links to another one's files, less those in skip."""
    for root, _, names in os.walk(os.path.join(out, base)):
        rel_root = os.path.relpath(root, os.path.join(out, base))
        os.makedirs(os.path.join(out, name, rel_root), exist_ok=True)
        for n in names:
            rel = os.path.normpath(os.path.join(rel_root, n))
            if rel not in skip:
                os.symlink(os.path.join(root, n), os.path.join(out, name, rel))


def main(dofus_exe, out):
    shutil.rmtree(out, ignore_errors=True)
    for version in (1, 2):
        write_release(os.path.join(out, "release%d" % version), release_files(dofus_exe, version), version)
    link_site(out, "release2-nopacks", "release2", {"PelvatraRetroClient/pack_manifest.json"})
    link_site(out, "maintenance", "release1")
    open(os.path.join(out, "maintenance", "PelvatraRetroClient", "Maintenance"), "w").close()
    link_site(out, "broken", "release1", {"PelvatraRetroClient/data.info"})
    with open(os.path.join(out, "broken", "PelvatraRetroClient", "data.info"), "w") as f:
        f.write("not-a-version,12\r\n")
    os.symlink("release1", os.path.join(out, "served"))


if __name__ == "__main__":
    main(sys.argv[1], sys.argv[2])
