/*
 * Lists, validates, stores, selects and deletes cape images in the capes folder, and keeps the
 * selection and the pending-delete queue in the settings from SettingsService. A file that cannot
 * be deleted because of an IOException goes into the queue. The next GetCapes call retries it and
 * hides it from the list while it stays queued. SaveCape copies a file into the folder only after
 * IsValidImage has accepted it. Each change is written back through SettingsService.Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EliteClient.Launcher.Services;

public record CapeInfo(string Name, string Path, bool Selected);

public class CapeService
{
    private readonly SettingsService _settingsService;
    private const int MaxCapeDimension = 1024;

    public CapeService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Cleanup runs first, so the pending set built below holds only paths whose deletion failed
    /// again on this call.
    /// </summary>
    public List<CapeInfo> GetCapes()
    {
        CleanupPendingDeletes();

        var folder = _settingsService.GetCapesFolder();
        var selected = _settingsService.Settings.SelectedCapePath;
        var pending = new HashSet<string>(
            _settingsService.Settings.PendingCapeDeletes ?? new List<string>(),
            StringComparer.OrdinalIgnoreCase);
        if (!Directory.Exists(folder))
            return new List<CapeInfo>();

        // Only .png, .jpg, .jpeg and .gif files count, so "name.png.deleted" marker files never
        // show up. Selected is an exact string comparison with the stored path.
        return Directory.GetFiles(folder)
            .Where(f => (f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                         f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                         f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                         f.EndsWith(".gif", StringComparison.OrdinalIgnoreCase)) &&
                        !pending.Contains(f))
            .Select(f => new CapeInfo(
                Path.GetFileNameWithoutExtension(f),
                f,
                f == selected))
            .ToList();
    }

    /// <summary>
    /// Retries each queued deletion and also removes a "path.deleted" sibling if one exists. Only
    /// an IOException re-queues a path. Any other exception leaves it out of the new list, or ends
    /// the loop with the stored list unchanged.
    /// </summary>
    private void CleanupPendingDeletes()
    {
        var pending = _settingsService.Settings.PendingCapeDeletes;
        if (pending == null || pending.Count == 0)
            return;

        var remaining = new List<string>();
        foreach (var path in pending)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);

                var markedPath = path + ".deleted";
                if (File.Exists(markedPath))
                    File.Delete(markedPath);
            }
            catch (IOException)
            {
                remaining.Add(path);
            }
        }

        // The list is replaced and saved even when every path succeeded, which empties the queue.
        _settingsService.Settings.PendingCapeDeletes = remaining;
        _settingsService.Save();
    }

    /// <summary>
    /// Returns the path actually written, which differs from folder/name+ext when the fallback name
    /// is used.
    /// </summary>
    public string SaveCape(string sourcePath, string name)
    {
        if (!IsValidImage(sourcePath))
            throw new InvalidDataException("Datei ist kein gueltiges PNG/JPG/GIF-Bild.");

        var folder = _settingsService.GetCapesFolder();
        var ext = Path.GetExtension(sourcePath);
        if (string.IsNullOrWhiteSpace(ext))
            ext = ".png";

        // The name is used as given apart from the blank case. For example, "" with "a.gif"
        // becomes "cape.gif", and a source without an extension gets ".png".
        var safe = string.IsNullOrWhiteSpace(name) ? "cape" : name;
        var dest = Path.Combine(folder, safe + ext);

        // When the source already is the destination (full paths compared case-insensitively), no
        // copy is made and the file is only selected.
        var sourceFull = Path.GetFullPath(sourcePath);
        var destFull = Path.GetFullPath(dest);
        if (!string.Equals(sourceFull, destFull, StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                File.Copy(sourcePath, dest, overwrite: true);
            }
            catch (IOException)
            {
                // If overwriting fails, the cape is stored under a timestamp suffix accurate to
                // milliseconds, such as name-yyyyMMddHHmmssfff.png. Overwrite is false here, so a
                // second failure throws to the caller.
                var fallback = $"{safe}-{DateTime.Now:yyyyMMddHHmmssfff}{ext}";
                dest = Path.Combine(folder, fallback);
                File.Copy(sourcePath, dest, overwrite: false);
            }
        }

        // A cape saved again under a path queued for deletion must not be deleted later.
        _settingsService.Settings.PendingCapeDeletes?.RemoveAll(p => string.Equals(p, dest, StringComparison.OrdinalIgnoreCase));
        _settingsService.Settings.SelectedCapePath = dest;
        _settingsService.Save();

        return dest;
    }

    /// <summary>
    /// Accepts only PNG, GIF or JPEG files whose width and height are both 1 to 1024. Any
    /// exception, such as a missing or locked file, yields false.
    /// </summary>
    public static bool IsValidImage(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            Span<byte> header = stackalloc byte[24];
            int read = stream.Read(header);
            // Fewer than 10 bytes cannot hold a GIF size field, so such files are rejected before
            // any format check.
            if (read < 10)
                return false;

            if (read >= 24 &&
                header[0] == 0x89 && header[1] == 0x50 && header[2] == 0x4E && header[3] == 0x47 &&
                header[4] == 0x0D && header[5] == 0x0A && header[6] == 0x1A && header[7] == 0x0A)
            {
                if (header[12] != 0x49 || header[13] != 0x48 || header[14] != 0x44 || header[15] != 0x52)
                    return false;
                // Width and height sit big-endian in bytes 16 to 23. For example, 00 00 04 00
                // gives 1024, which passes, and 00 00 04 01 gives 1025, which fails.
                int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
                return IsWithinLimit(width, height);
            }

            if (read >= 6 &&
                header[0] == 'G' && header[1] == 'I' && header[2] == 'F' && header[3] == '8' &&
                (header[4] == '7' || header[4] == '9') && header[5] == 'a')
            {
                // GIF stores width and height little-endian. For example, 40 00 gives 64.
                int width = header[6] | (header[7] << 8);
                int height = header[8] | (header[9] << 8);
                return IsWithinLimit(width, height);
            }

            if (header[0] == 0xFF && header[1] == 0xD8)
            {
                // The header read went past the SOI marker, so the scan starts right after it.
                stream.Position = 2;
                while (true)
                {
                    int b = stream.ReadByte();
                    if (b == -1) return false;
                    // Bytes outside a marker are skipped until the next 0xFF. Repeated 0xFF bytes
                    // are fill bytes, and the loop below collapses them.
                    if (b != 0xFF) continue;

                    int marker;
                    do
                    {
                        marker = stream.ReadByte();
                        if (marker == -1) return false;
                    } while (marker == 0xFF);

                    // These markers carry no length field, so scanning continues straight after
                    // them.
                    if (marker >= 0xD0 && marker <= 0xD9) continue;
                    if (marker == 0x01) continue;

                    int lenHi = stream.ReadByte();
                    int lenLo = stream.ReadByte();
                    if (lenHi == -1 || lenLo == -1) return false;
                    int length = (lenHi << 8) | lenLo;
                    // The length counts its own two bytes, so anything below 2 is malformed. A
                    // valid length minus 2 is the payload size skipped below.
                    if (length < 2) return false;

                    bool isSof = marker == 0xC0 || marker == 0xC1 || marker == 0xC2 || marker == 0xC3 ||
                                 marker == 0xC5 || marker == 0xC6 || marker == 0xC7 ||
                                 marker == 0xC9 || marker == 0xCA || marker == 0xCB ||
                                 marker == 0xCD || marker == 0xCE || marker == 0xCF;
                    // A start-of-frame segment holds precision, then height, then width, each
                    // big-endian. For example, height bytes 02 00 give 512.
                    if (isSof)
                    {
                        int precision = stream.ReadByte();
                        int heightHi = stream.ReadByte();
                        int heightLo = stream.ReadByte();
                        int widthHi = stream.ReadByte();
                        int widthLo = stream.ReadByte();
                        if (precision == -1 || heightHi == -1 || heightLo == -1 || widthHi == -1 || widthLo == -1)
                            return false;

                        int height = (heightHi << 8) | heightLo;
                        int width = (widthHi << 8) | widthLo;
                        return IsWithinLimit(width, height);
                    }

                    // Any other segment is skipped whole so the next read lands on its end.
                    stream.Seek(length - 2, SeekOrigin.Current);
                }
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Both sides are inclusive. 1024×1024 passes, while 0 or 1025 on either side fails.
    /// </summary>
    private static bool IsWithinLimit(int width, int height) =>
        width > 0 && height > 0 && width <= MaxCapeDimension && height <= MaxCapeDimension;

    public void DeleteCape(string capePath)
    {
        if (File.Exists(capePath))
        {
            try
            {
                File.Delete(capePath);
            }
            catch (IOException)
            {
                // A locked file is queued at most once for GetCapes to retry. The comparison is
                // case-sensitive.
                var pending = _settingsService.Settings.PendingCapeDeletes ??= new List<string>();
                if (!pending.Contains(capePath))
                    pending.Add(capePath);
            }
        }

        // The selection is cleared even when deletion was only deferred, because the cape counts
        // as removed.
        if (_settingsService.Settings.SelectedCapePath == capePath)
            _settingsService.Settings.SelectedCapePath = null;

        _settingsService.Save();
    }

    /// <summary>
    /// The path is stored without checking that the file exists or is valid.
    /// </summary>
    public void SelectCape(string capePath)
    {
        _settingsService.Settings.SelectedCapePath = capePath;
        _settingsService.Save();
    }
}
