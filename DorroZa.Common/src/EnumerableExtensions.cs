/*
 * LINQ-style helpers for sequences: appending items, dropping duplicates by key, finding the index
 * of the first match, splitting into chunks, running an action on each element and testing for
 * exactly one element. Concat, DistinctBy and ChunksOf are deferred and read the source only when
 * their result is enumerated. FirstIndex, FirstIndexOrDefault, ForEach and ExactlyOne read it at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Common
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> sequence, T value)
        {
            return Enumerable.Concat(sequence, new[] { value });
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> sequence, params IEnumerable<T>[] otherSequences)
        {
            IEnumerable<T> resultSequence = sequence;

            foreach (var seq in otherSequences)
            {
                resultSequence = Enumerable.Concat(resultSequence, seq);
            }

            return resultSequence;
        }


        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Keeps the first element for each key. The set is created once per call, so a second
            // enumeration of the same result yields nothing, because every key has already been
            // seen.
            var seenKeys = new HashSet<TKey>();
            return source.Where(element => seenKeys.Add(keySelector(element)));
        }


        public static int FirstIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var index = source.FirstIndexOrDefault(predicate);

            if (index is null)
            {
                throw new InvalidOperationException("No element in the sequence matches the predicate");
            }
            return index.Value;
        }

        /// <summary>
        /// Counts from zero: for 5, 8, 9 with x &gt; 6 it returns 1. It returns null when nothing
        /// matches or the sequence is empty.
        /// </summary>
        public static int? FirstIndexOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var index = 0;

            foreach (var el in source)
            {
                if (predicate(el))
                {
                    return index;
                }

                index++;
            }

            return null;
        }

        public static IEnumerable<IEnumerable<T>> ChunksOf<T>(this IEnumerable<T> source, int chunkSize)
        {
            using (var enumerator = source.GetEnumerator())
            {
                var chunk = new List<T>();

                while (enumerator.MoveNext())
                {
                    chunk.Add(enumerator.Current);

                    // The same list is handed out for every chunk and is cleared when the consumer
                    // asks for the next one, so each chunk must be used or copied first. For
                    // example, 1..5 in chunks of 2 yields 1,2 then 3,4 then 5. With a chunk size
                    // below 1 the count never matches, so everything comes back as one final
                    // chunk.
                    if (chunk.Count == chunkSize)
                    {
                        yield return chunk;
                        chunk.Clear();
                    }
                }

                if (chunk.Count > 0)
                {
                    yield return chunk;
                }
            }
        }


        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var element in source)
            {
                action(element);
            }
        }


        public static bool ExactlyOne<T>(this IEnumerable<T> source)
        {
            // Reads at most two elements, so it also works on endless sequences.
            using (var enumer = source.GetEnumerator())
            {
                if (!enumer.MoveNext())
                {
                    return false;
                }

                if (enumer.MoveNext())
                {
                    return false;
                }
            }

            return true;
        }

        public static bool ExactlyOne(this IEnumerable source)
        {
            // Performs the same test on non-generic sequences, reading at most two elements.
            var enumer = source.GetEnumerator();
            if (!enumer.MoveNext())
            {
                return false;
            }

            if (enumer.MoveNext())
            {
                return false;
            }

            return true;
        }
    }
}
