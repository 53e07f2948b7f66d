/*
 * Declares file system access: an InitDirectory call with an optional working directory, Temp,
 * Data and Doc paths, path combining, existence checks, byte reads and writes, and opening and
 * closing streams.
 */
using System.IO;

namespace CyneZo.Framework.Services
{
    public interface ISystemService
    {
        void InitDirectory(string workdir = "");

        string Temp { get; }
        string Data { get; }
        string Doc { get; }
        string CombinePath(string dir, string path);
        bool Exists(string path);
        bool DirExists(string path);
        void CreateDirectory(string path);
        void WriteAllByte(string path, byte[] buffer);
        byte[] ReadAllByte(string path);
        Stream OpenRead(string path);
        Stream OpenWrite(string path);
        void CloseStream(Stream stm);
    }
}
