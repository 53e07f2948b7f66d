/*
 * Exposes the archive's two document lists, a change event, and the calls that load images, save,
 * advance status and remove documents.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Services;
using EvneTra.Capture;
using System;
using System.Collections.Generic;

namespace EvneTra.Archive
{
    public interface IArchiveService
    {
        event EventHandler ListChanged;
        IEnumerable<Document> DocumentList { get; }

        IEnumerable<Document> OutboxList { get; }

        void FillData(Document doc);

        void Remove(Document doc);

        void UpdateDocument(Document doc);

        void UpdateStatus(Document doc, DocumentStatus status);
    }
}
