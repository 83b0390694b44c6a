/*
 * Attaches a changeable set of tags to an arbitrary object. It raises an event with the holder,
 * the tag and a flag whenever a tag changes.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.ApplicationServices.Tagging
{
    public interface ITagHolder
    {
        void AddTag(ITag tag);
        void RemoveTag(ITag tag);
        bool HasTag(ITag tag);

        object Object { get; }
        IEnumerable<ITag> Tags { get; }

        event Action<ITagHolder, ITag, bool> TagChanged;
    }
}
