/*
 * Declares showing the difference between a new and an old file, optionally with a callback on
 * disposal, plus an event that requests diff content.
 */
using System;

namespace DorroZa.ApplicationServices
{
    public interface IDiffer
    {
        event Action<string, Action> RequestShowDiffContent;
        void Show(string newFilePath, string oldFilePath);
        void Show(string newFilePath, string oldFilePath, Action whenDisposed);
    }
}
