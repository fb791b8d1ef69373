/*
 * Maps a function key to the Type of the streaming adjunct that evaluates that function in
 * streaming mode, and creates a new adjunct instance on each lookup. The table is filled once in
 * the static constructor, before any lookup can run, and this class never changes it afterwards.
 * Standard functions are keyed by a bare name, while four keys carry a "saxon:" prefix; a lookup
 * succeeds only when the supplied string matches a key exactly.
 */
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Impl.Helpers;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream
{




    /**
     * This class defines the relationship between the name of an XPath function and the
     * class used to implement the function when used in streaming mode.
     */

	public class StreamerMap
	{

        /// <summary>
        /// Holds Type objects rather than instances, so each call to getStreamingAdjunct builds its
        /// own adjunct and no adjunct object is shared between lookups.
        /// </summary>
        private static readonly IDictionary<String, Type> map;
		static StreamerMap()
        {

            // The entries below are added to whatever map emptyAdjunctMap returns.
            map = StreamingAdjunct.emptyAdjunctMap();
            MapUtils.Put(map, "AccumulatorAfter", typeof(AccumulatorAfterStreamer));
            MapUtils.Put(map, "BooleanFn", typeof(BooleanFnStreamer));
            MapUtils.Put(map, "CodepointsToString", typeof(CodepointsToStringStreamer));
            MapUtils.Put(map, "Count", typeof(CountStreamer));
            MapUtils.Put(map, "CurrentGroup", typeof(CurrentGroupStreamer));
            MapUtils.Put(map, "CurrentMergeGroup", typeof(CurrentMergeGroupStreamer));
            MapUtils.Put(map, "DeepEqual", typeof(DeepEqualStreamer));
            MapUtils.Put(map, "DistinctValues", typeof(DistinctValuesStreamer));
            MapUtils.Put(map, "Empty", typeof(EmptyStreamer));
            MapUtils.Put(map, "Exists", typeof(ExistsStreamer));
            MapUtils.Put(map, "FilterFn", typeof(FilterFnStreamer));
            MapUtils.Put(map, "Fold", typeof(FoldStreamer));
            MapUtils.Put(map, "IndexOf", typeof(IndexOfStreamer));
            MapUtils.Put(map, "InsertBefore", typeof(InsertBeforeStreamer));
            MapUtils.Put(map, "Last", typeof(LastStreamer));
            MapUtils.Put(map, "MapEntry", typeof(MapEntryStreamer));
            MapUtils.Put(map, "Minimax", typeof(MinimaxStreamer));
            MapUtils.Put(map, "NewMap", typeof(NewMapStreamer));
            MapUtils.Put(map, "NotFn", typeof(NotFnStreamer));
            MapUtils.Put(map, "Outermost", typeof(OutermostStreamer));
            MapUtils.Put(map, "Remove", typeof(RemoveStreamer));
            MapUtils.Put(map, "Reverse", typeof(ReverseStreamer));
            MapUtils.Put(map, "Root", typeof(RootStreamer));
            MapUtils.Put(map, "SnapshotFn", typeof(SnapshotFnStreamer));
            MapUtils.Put(map, "StringFn", typeof(StringFnStreamer));
            MapUtils.Put(map, "Subsequence", typeof(SubsequenceStreamer));
            MapUtils.Put(map, "Trace", typeof(TraceStreamer));
            MapUtils.Put(map, "TreatFn", typeof(TreatFnStreamer));
            MapUtils.Put(map, "XmlToJsonFn", typeof(XmlToJsonFnStreamer));
            // These four keys include the saxon: prefix, so a caller must pass the prefixed form;
            // a bare name such as ItemsUntil has no entry.
            MapUtils.Put(map, "saxon:ItemsUntil", typeof(ItemsUntilStreamer));
            MapUtils.Put(map, "saxon:ItemsBefore", typeof(ItemsBeforeStreamer));
            MapUtils.Put(map, "saxon:ItemsFrom", typeof(ItemsFromStreamer));
            MapUtils.Put(map, "saxon:ItemsAfter", typeof(ItemsAfterStreamer));


        }

        /// <summary>
        /// Returns null for a null key or for a key with no entry, so callers must read null as "no
        /// streaming implementation". Otherwise it instantiates the mapped type through
        /// Activator.CreateInstance, which needs a public parameterless constructor.
        /// </summary>
        public static StreamingAdjunct getStreamingAdjunct(String f)
        {
            if (f == null)
            {
                return null;
            }
            try
            {
                Type suppCls = MapUtils.Get(map, f);
                return suppCls == null ? null : (StreamingAdjunct)Activator.CreateInstance(suppCls);
            }

#pragma warning disable CA1031
            catch (Exception e)
            {
                // Any failure to instantiate is rethrown as an AssertionError that wraps the
                // original exception, rather than being reported as a null result.
                throw new Ejava.lang.AssertionError(e);
            }
#pragma warning restore CA1031
        }


    }
}
