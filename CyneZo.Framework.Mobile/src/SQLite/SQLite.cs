/*
 * Flag and action enums for SQLite use: options for table creation, kinds of change notification,
 * and flags for opening a connection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using CyneZo.Framework.Mobile;
namespace SQLite
{
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        /// <summary>
        /// Combines both implicit options: 1 | 2 = 3.
        /// </summary>
        AllImplicit = ImplicitPK | ImplicitIndex,
        AutoIncPK = 4
    }

    public enum NotifyTableChangedAction
    {
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// Values combine with bitwise OR, so ReadWrite | Create is 6. The protection values share
    /// bits: 0x00300000 equals Complete | CompleteUnlessOpen.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }
}
