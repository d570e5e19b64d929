/*
 * Reads and creates small files only through a verified parent directory, and checks ownership,
 * file type and permission bits before any bytes are used. Parent opens the directory, Check
 * validates each handle through statx, and Read and WriteNew open the final name relative to that
 * directory's descriptor. Credential builds on Read to return one trimmed text value. Every
 * failure surfaces as BraleTorException.Input with a fixed code.
 */
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
namespace BraleTor;
public static class PrivateFiles {
    const int CloseExec = 0x80000, NoFollow = 0x20000, NonBlock = 0x800, DirectoryFlag = 0x10000;
    /// <summary>
    /// Only the fields read here are mapped into the 256-byte buffer that statx fills; these
    /// offsets are used only after Parent has required Linux on x64.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 256)]
    struct Stat {
        [FieldOffset(0)] public uint Mask;
        [FieldOffset(20)] public uint Uid;
        [FieldOffset(28)] public ushort Mode;
        [FieldOffset(40)] public ulong Size;
    }
    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)]
    private static extern int openat(int dir, string path, int flags, uint mode);
    [DllImport("libc", SetLastError = true)]
    private static extern int statx(int fd, string path, int flags, uint mask, out Stat stat);
    [DllImport("libc", SetLastError = true)]
    private static extern uint geteuid();
    [DllImport("libc", SetLastError = true)]
    private static extern int fsync(int fd);
    [DllImport("libc", SetLastError = true)]
    private static extern int unlinkat(int dir, string path, int flags);
    /// <summary>
    /// Throws unless all of these hold: the handle is valid, statx succeeds on the descriptor
    /// itself with an empty path, the returned mask has all required bits, the owner is the
    /// effective user, and both the type bits and the low twelve mode bits equal the fixed values
    /// for a directory or for a file.
    /// </summary>
    static Stat Check(SafeFileHandle handle, bool directory) {
        if (handle.IsInvalid || statx(handle.DangerousGetHandle().ToInt32(), "", 0x1000, 0x7FF, out var info) != 0 || (info.Mask & 0x20B) != 0x20B || info.Uid != geteuid() || (info.Mode & 0xF000) != (directory ? 0x4000 : 0x8000) || (info.Mode & 0xFFF) != (directory ? 0x1C0 : 0x180)) throw new IOException();
        return info;
    }
    static SafeFileHandle Parent(string path) {
        if (!OperatingSystem.IsLinux() || RuntimeInformation.OSArchitecture != Architecture.X64) throw new IOException();
        var handle = new SafeFileHandle((IntPtr)open(Path.GetDirectoryName(Path.GetFullPath(path)) ?? throw new IOException(), DirectoryFlag | NonBlock | NoFollow | CloseExec), true);
        // The handle owns the descriptor, so a failed open yields an invalid handle that Check
        // rejects, and the handle is disposed before the exception is rethrown.
        try { Check(handle, true); return handle; } catch { handle.Dispose(); throw; }
    }
    public static byte[] Read(string path, int limit = 128 * 1024) {
        try {
            // NoFollow equals 131072, so limit must be from 1 through 131072; the default 128 *
            // 1024 is exactly that cap.
            if (limit is < 1 or > NoFollow) throw new IOException();
            using var parent = Parent(path);
            var handle = new SafeFileHandle((IntPtr)openat(parent.DangerousGetHandle().ToInt32(), Path.GetFileName(path), NoFollow | NonBlock | CloseExec, 0), true);
            try {
                var before = Check(handle, false);
                // Empty files and files larger than limit are rejected before any buffer is
                // allocated.
                if (before.Size is < 1 or > int.MaxValue || before.Size > (ulong)limit) throw new IOException();
                using var stream = new FileStream(handle, FileAccess.Read);
                var bytes = new byte[(int)before.Size];
                stream.ReadExactly(bytes);
                // An extra byte, or a size that differs on the second check, means the file
                // changed during the read, so the bytes are discarded.
                if (stream.ReadByte() != -1 || Check(handle, false).Size != before.Size) throw new IOException();
                return bytes;
            } finally { handle.Dispose(); }
        } catch { throw BraleTorException.Input("invalid_private_file"); }
    }
    public static void WriteNew(string path, byte[] bytes) {
        try {
            if (bytes.Length is < 1 or > NoFollow) throw new IOException();
            using var parent = Parent(path);
            // The creation mode 0x180 matches the permission value that Check then requires for
            // files.
            var handle = new SafeFileHandle((IntPtr)openat(parent.DangerousGetHandle().ToInt32(), Path.GetFileName(path), NoFollow | NonBlock | CloseExec | 0x1 | 0x40 | 0x80, 0x180), true);
            try {
                // The new file is checked, its data is flushed to disk, and then the parent
                // directory is synced so that the new name is persisted too.
                Check(handle, false); using (var stream = new FileStream(handle, FileAccess.Write)) { stream.Write(bytes); stream.Flush(true); } if (fsync(parent.DangerousGetHandle().ToInt32()) != 0) throw new IOException();
            } catch {
                // A file this call created is removed again, so no partial file stays behind.
                if (!handle.IsInvalid) unlinkat(parent.DangerousGetHandle().ToInt32(), Path.GetFileName(path), 0);
                throw;
            } finally { handle.Dispose(); }
        } catch { throw BraleTorException.Input("intent_persistence_failed"); }
    }
    public static string Credential(string path) {
        string value;
        // Decoding throws on invalid UTF-8. One trailing "\n" and then one "\r" are removed, so
        // "abc\r\n" becomes "abc" but "abc\n\n" keeps one newline. The result then passes through
        // Protocol.Token.
        try { value = new UTF8Encoding(false, true).GetString(Read(path, 4096)); if (value.EndsWith("\n", StringComparison.Ordinal)) value = value[..^1]; if (value.EndsWith("\r", StringComparison.Ordinal)) value = value[..^1]; value = Protocol.Token(value); } catch { throw BraleTorException.Input("invalid_private_file"); }
        return value;
    }
}
