/*
 * Declares what a storage backend does with FileNode values: list a folder, optionally
 * recursively; upload and download through an optional IDataFilter; fill, move, copy and delete
 * nodes; and create folders and files.
 */
using CyneZo.Framework.Data;

namespace CyneZo.Framework.Cloud
{
    public interface IStorage
    {
        string Name { get; }

        FileNode ListFolder(string path, bool recursive = false);

        void Upload(FileNode src, IDataFilter filter = null);

        void Fill(FileNode file);

        byte[] Download(FileNode info, IDataFilter filter = null);

        void Move(FileNode old, FileNode newInfo);

        void Copy(FileNode old, FileNode newInfo);

        void Delete(FileNode old);

        FileNode CreateFolder(string folder);

        string RootPath { get; }

        FileNode CreateFile(string path);
    }
}
