// Stand-in for Easy Save 2: ES2, saving and loading values by identifier.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// An identifier is a file path, relative to Application.persistentDataPath unless rooted, optionally
/// followed by "?tag=name". A file holds any number of tagged values; a value saved without a tag
/// replaces the whole file. The file format is this stand-in's own: "ES2S", a version, then for each
/// tag its name, its byte length and the value as its ES2Type wrote it.
/// </summary>
public static class ES2
{
    private const int Version = 1;
    private static readonly byte[] Magic = Encoding.ASCII.GetBytes("ES2S");
    private static readonly object FileLock = new object();

    public static void Save<T>(T data, string identifier)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        var stream = new MemoryStream();
        using (var writer = new ES2Writer(stream))
        {
            writer.Write(data);
        }

        var path = GetPath(identifier, out var tag);
        lock (FileLock)
        {
            var entries = tag != null && File.Exists(path) ? ReadEntries(path) : new List<KeyValuePair<string, byte[]>>();
            entries.RemoveAll(e => e.Key == (tag ?? string.Empty));
            entries.Add(new KeyValuePair<string, byte[]>(tag ?? string.Empty, stream.ToArray()));
            WriteEntries(path, entries);
        }
    }

    public static T Load<T>(string identifier)
    {
        using (var reader = new ES2Reader(new MemoryStream(LoadBytes(identifier))))
        {
            return reader.Read<T>();
        }
    }

    public static List<T> LoadList<T>(string identifier)
    {
        using (var reader = new ES2Reader(new MemoryStream(LoadBytes(identifier))))
        {
            return reader.ReadList<T>();
        }
    }

    public static T[] LoadArray<T>(string identifier)
    {
        using (var reader = new ES2Reader(new MemoryStream(LoadBytes(identifier))))
        {
            return reader.ReadArray<T>();
        }
    }

    /// <summary>
    /// Without a tag: whether the file or folder exists. With a tag: whether the file holds it.
    /// </summary>
    public static bool Exists(string identifier)
    {
        var path = GetPath(identifier, out var tag);
        lock (FileLock)
        {
            if (tag == null)
            {
                return File.Exists(path) || Directory.Exists(path);
            }

            return File.Exists(path) && ReadEntries(path).Any(e => e.Key == tag);
        }
    }

    /// <summary>
    /// Without a tag: deletes the file, or the folder with everything in it. With a tag: removes that tag.
    /// </summary>
    public static void Delete(string identifier)
    {
        var path = GetPath(identifier, out var tag);
        lock (FileLock)
        {
            if (tag != null)
            {
                if (File.Exists(path))
                {
                    var entries = ReadEntries(path);
                    entries.RemoveAll(e => e.Key == tag);
                    WriteEntries(path, entries);
                }
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    /// <summary>
    /// The names (without folder) of the files in a folder; none when it does not exist.
    /// </summary>
    public static string[] GetFiles(string path)
    {
        return GetFiles(path, "*");
    }

    public static string[] GetFiles(string path, string searchPattern)
    {
        var folder = GetPath(path, out _);
        if (!Directory.Exists(folder))
        {
            return new string[0];
        }

        return Directory.GetFiles(folder, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern)
            .Select(Path.GetFileName)
            .OrderBy(name => name, StringComparer.Ordinal)
            .ToArray();
    }

    private static byte[] LoadBytes(string identifier)
    {
        var path = GetPath(identifier, out var tag);
        lock (FileLock)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Easy Save file not found: " + path, path);
            }

            var entries = ReadEntries(path);
            var found = entries.Where(e => e.Key == (tag ?? string.Empty)).ToList();
            if (found.Count == 0 && tag == null && entries.Count > 0)
            {
                found.Add(entries[0]);
            }

            if (found.Count == 0)
            {
                throw new KeyNotFoundException("Easy Save tag '" + tag + "' not found in " + path);
            }

            return found[0].Value;
        }
    }

    private static string GetPath(string identifier, out string tag)
    {
        if (identifier == null)
        {
            throw new ArgumentNullException(nameof(identifier));
        }

        tag = null;
        var path = identifier;
        var query = identifier.IndexOf('?');
        if (query >= 0)
        {
            path = identifier.Substring(0, query);
            // Every query parameter except tag is read and then dropped here, so settings such as
            // encrypt or password have no effect in this stub, whereas Easy Save 2 applies them
            // when saving and loading.
            foreach (var parameter in identifier.Substring(query + 1).Split('&'))
            {
                if (parameter.StartsWith("tag=", StringComparison.Ordinal))
                {
                    tag = parameter.Substring(4);
                }
            }
        }

        return Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);
    }

    private static List<KeyValuePair<string, byte[]>> ReadEntries(string path)
    {
        var entries = new List<KeyValuePair<string, byte[]>>();
        using (var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
        {
            if (reader.BaseStream.Length < Magic.Length || !reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
            {
                throw new IOException("Not an Easy Save file: " + path);
            }

            var version = reader.ReadInt32();
            if (version != Version)
            {
                throw new IOException("Unknown Easy Save file version " + version + ": " + path);
            }

            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var tag = reader.ReadString();
                var length = reader.ReadInt32();
                entries.Add(new KeyValuePair<string, byte[]>(tag, reader.ReadBytes(length)));
            }
        }

        return entries;
    }

    private static void WriteEntries(string path, List<KeyValuePair<string, byte[]>> entries)
    {
        var folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        using (var writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
        {
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(entries.Count);
            foreach (var entry in entries)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value.Length);
                writer.Write(entry.Value);
            }
        }
    }
}
