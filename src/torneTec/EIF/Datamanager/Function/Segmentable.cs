/*
 * Answers address questions about objects that each cover an inclusive address range [start, end];
 * the two ends are read through a pair of IDataAccessor<UInt64> instances. GetObjects, GetObject
 * and GetOffset locate one address, and the two GetContent overloads slice a content sequence from
 * that address. Filter first picks objects by how the ranges of two sets relate: equal,
 * overlapping or adjacent. If a generator callback is supplied, it then builds new objects by
 * regenerating, merging, splitting or packing those ranges. The callback gets a start, an
 * inclusive end and the source objects of each result. The private helpers do the recursive
 * splitting and the overlap search used by the splitting stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data;

namespace torneTec.EIF.Datamanager.Function
{
    /// <summary>
    /// Holds no state; every member is static and works only on its arguments, so the calls can be
    /// made in any order.
    /// </summary>
    public class Segmentable
    {
        //
        // Summary:
        //      Returns the Objects defined with the Addresses within the different Segments.
        //
        public static IEnumerable<IObjectBase> GetObjects(IEnumerable<IObjectBase> iObjectList, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, UInt64 Address)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            // Linear scan with inclusive bounds at both ends. For example, with Address 20, ranges
            // [10,20] and [20,30] both match, while [21,30] does not. Matches keep the input
            // order, and an empty list comes back if nothing contains the address.
            foreach (IObjectBase curretntObject in iObjectList)
            {
                UInt64 start = iDatAddress.GetValue(curretntObject);
                UInt64 end = iDatAddressEnd.GetValue(curretntObject);
                if((start <= Address) && (Address <= end))
                    _temp_list.Add(curretntObject);
            }
            return _temp_list;
        }

        //
        // Summary:
        //      Returns the Object defined with the Addresses within the different Segments.
        //      If more then one objects are defined with this address or no objects are defined with this address null is returned.
        //
        public static IObjectBase GetObject(IEnumerable<IObjectBase> iObjectList, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, UInt64 Address)
        {
            IEnumerable<IObjectBase> _temp_list = GetObjects(iObjectList, iDatAddress, iDatAddressEnd, Address);
            // Both zero matches and several overlapping matches give null, so callers cannot tell
            // an empty address from an ambiguous one by the result alone.
            if (_temp_list.Count() == 1)
                return _temp_list.First();
            else
                return null;
        }

        //
        // Summary:
        //      Calculates the Offset from the Addresses to the given Base Object.
        //      Returns false if the given Address is not in the Segment of the given Object.
        //
        public static Boolean GetOffset(IObjectBase iObject, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, UInt64 Address, out UInt64 Offset)
        {
            UInt64 start = iDatAddress.GetValue(iObject);
            UInt64 end = iDatAddressEnd.GetValue(iObject);

            // Inclusive test, so an address equal to either end is inside. Offset is still set to
            // 0 on failure because an out parameter must be assigned on every return path.
            if ((start > Address) || (Address > end))
            {
                Offset = 0;
                return false;
            }

            // Zero-based distance from the start. For example, start 100 and Address 105 give
            // Offset 5, and Address equal to start gives 0.
            Offset = Address - start;
            return true;
        }

        //
        // Summary:
        //      Filters Objects out of an enumeration of Objects which are representing the connection of Segments.
        //      E.g. returns all objects which are overlapping other objects in the Segment/Memory if all called with Segmentable.FilterFlags.IntersectingSet
        //
        // Specialties:
        //      Segmentable.FilterFlags.First is working in only one way (Start -> End).
        //      Segmentable.FilterFlags.Second is the inverted version of <Segmentable.FilterFlags.First>.
        //      Segmentable.FilterFlags.IntersectingSet or Segmentable.FilterFlags.IntersectingSetInv solely are not recommended,
        //      because the return isn't FirstEaualSecond or SecondEaualFirst depending on the input.
        //      At least one of Segmentable.FilterFlags.First or Segmentable.FilterFlags.Second  should be set otherwise the return will be empty.
        //      If more then Segmentable.FilterFlags Flag is set the connections are ORed into the return.
        //
        public static IEnumerable<IObjectBase> Filter(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSlave, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, Func<UInt64, UInt64, List<IObjectBase>, IObjectBase> GenratorFunctor, Segmentable.FilterFlags Filter)
        {
            // Shared accumulator for every stage below. With both First and Second set, a stage
            // runs in both directions, so the result can hold objects from both inputs, and the
            // same object can appear more than once if several stages select it.
            List<IObjectBase> _temp_list = new List<IObjectBase>();

            // Selection stages: each flag-checking block adds the selected input objects
            // themselves. With First it compares eNFirst against eNSlave, and with Second the
            // roles are swapped, so the objects come from eNSlave. If neither First nor Second is
            // set, no selection happens.
            if (Segmentable.FilterFlags.IntersectingSet == (Filter & Segmentable.FilterFlags.IntersectingSet))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    _temp_list.AddRange(FilterIntersectingSet(eNFirst, eNSlave, iDatAddress, iDatAddressEnd));
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    _temp_list.AddRange(FilterIntersectingSet(eNSlave, eNFirst, iDatAddress, iDatAddressEnd));
                }
            }
            if (Segmentable.FilterFlags.IntersectingSetInv == (Filter & Segmentable.FilterFlags.IntersectingSetInv))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    _temp_list.AddRange(FilterIntersectingSetInv(eNFirst, eNSlave, iDatAddress, iDatAddressEnd));
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    _temp_list.AddRange(FilterIntersectingSetInv(eNSlave, eNFirst, iDatAddress, iDatAddressEnd));
                }
            }
            if (Segmentable.FilterFlags.TouchingSet == (Filter & Segmentable.FilterFlags.TouchingSet))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    _temp_list.AddRange(FilterTouchingSet(eNFirst, eNSlave, iDatAddress, iDatAddressEnd));
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    _temp_list.AddRange(FilterTouchingSet(eNSlave, eNFirst, iDatAddress, iDatAddressEnd));
                }
            }
            if (Segmentable.FilterFlags.TouchingSetInv == (Filter & Segmentable.FilterFlags.TouchingSetInv))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    _temp_list.AddRange(FilterTouchingSetInv(eNFirst, eNSlave, iDatAddress, iDatAddressEnd));
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    _temp_list.AddRange(FilterTouchingSetInv(eNSlave, eNFirst, iDatAddress, iDatAddressEnd));
                }
            }
            if (Segmentable.FilterFlags.Concatenate == (Filter & Segmentable.FilterFlags.Concatenate))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    _temp_list.AddRange(FilterConcatenate(eNFirst, eNSlave, iDatAddress, iDatAddressEnd));
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    _temp_list.AddRange(FilterConcatenate(eNSlave, eNFirst, iDatAddress, iDatAddressEnd));
                }
            }
            if (Segmentable.FilterFlags.ConcatenateInv == (Filter & Segmentable.FilterFlags.ConcatenateInv))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    _temp_list.AddRange(FilterConcatenateInv(eNFirst, eNSlave, iDatAddress, iDatAddressEnd));
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    _temp_list.AddRange(FilterConcatenateInv(eNSlave, eNFirst, iDatAddress, iDatAddressEnd));
                }
            }

            // Without a generator the method stops here. Regenerate, ExtendTouching,
            // ExtendConcatenating, ReduceTouching and Move are then ignored even if set, and only
            // the selection results are returned.
            if (GenratorFunctor == null)
                return _temp_list;

            List<IObjectBase> _temp_list_2;
            // Replaces each selected object with a freshly generated one over the same [start,
            // end], with that object as its only source. The count and order stay the same.
            if (Segmentable.FilterFlags.Regenerate == (Filter & Segmentable.FilterFlags.Regenerate))
            {
                _temp_list_2 = new List<IObjectBase>(_temp_list.Count);
                foreach (IObjectBase o in _temp_list)
                {
                    _temp_list_2.Add(GenratorFunctor.Invoke(iDatAddress.GetValue(o), iDatAddressEnd.GetValue(o), new List<IObjectBase>() { o }));
                }
                _temp_list = _temp_list_2;
            }
            if (Segmentable.FilterFlags.ExtendTouching == (Filter & Segmentable.FilterFlags.ExtendTouching))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    // Grows a range outward from each first object by absorbing slave objects that
                    // overlap it and stick out past it on at least one side. The results are
                    // appended after the selection results. A first object with no such partner
                    // adds nothing.
                    foreach (IObjectBase o1 in eNFirst)
                    {
                        _temp_list_2 = new List<IObjectBase>();
                        UInt64 startAddress = iDatAddress.GetValue(o1);
                        UInt64 EndAddress = iDatAddressEnd.GetValue(o1);
                        _temp_list_2.Add(o1);
                        Boolean foundone = false;
                        // Each pass rescans eNSlave from the beginning and absorbs at most one
                        // object, because every branch breaks. Each absorption strictly widens
                        // [startAddress, EndAddress], so an absorbed object lies fully inside
                        // afterwards and cannot match again, which makes the loop end.
                        do
                        {
                            foundone = false;
                            foreach (IObjectBase o2 in eNSlave)
                            {
                                UInt64 start = iDatAddress.GetValue(o2);
                                UInt64 end = iDatAddressEnd.GetValue(o2);
                                // Overlap test for inclusive ranges, followed by the rule that o2
                                // must start before or end after the current range. Slave objects
                                // already fully inside are skipped, so they are never listed as
                                // sources.
                                if ((startAddress <= end) && (start <= EndAddress))
                                    if ((startAddress > start) || (EndAddress < end))
                                    {
                                        if ((startAddress <= end) && (start <= EndAddress))
                                        {
                                            // Three cases follow. If o2 covers both sides, the
                                            // range becomes o2's. If o2 does not start earlier, it
                                            // must end later, so only the end moves. Otherwise it
                                            // starts earlier but ends within the range, so only
                                            // the start moves.
                                            if ((startAddress > start) && (EndAddress < end))
                                            {
                                                _temp_list_2.Add(o2);
                                                startAddress = start;
                                                EndAddress = end;
                                                foundone = true;
                                                break;
                                            }
                                            else if (startAddress <= start) // second is concatenating first at the End. 
                                            {
                                                // Example: current [10,20] and o2 [15,30] give
                                                // [10,30]. A later pass can then absorb [25,40] to
                                                // give [10,40], with the sources [o1, [15,30],
                                                // [25,40]].
                                                _temp_list_2.Add(o2);
                                                EndAddress = end;
                                                foundone = true;
                                                break;  // fits
                                            }
                                            else  // second is concatenating first at the Start.
                                            {
                                                // Example: current [10,20] and o2 [5,12] give
                                                // [5,20]. Sources are appended in the order they
                                                // were absorbed, not in address order.
                                                _temp_list_2.Add(o2);
                                                startAddress = start;
                                                foundone = true;
                                                break;  // fits
                                            }
                                        }
                                    }
                            }
                        } while (foundone);
                        // Only ranges that absorbed at least one slave object produce output. The
                        // generator receives the grown bounds and every absorbed object, with the
                        // seed first.
                        if (1 < _temp_list_2.Count)
                            _temp_list.Add(GenratorFunctor.Invoke(startAddress, EndAddress, _temp_list_2));
                    }
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    // The same growth seeded from each slave object, absorbing first objects
                    // instead, with identical case rules. This runs independently of the First
                    // pass, so the same merged range can be produced twice.
                    foreach (IObjectBase o2 in eNSlave)
                    {
                        _temp_list_2 = new List<IObjectBase>();
                        UInt64 start = iDatAddress.GetValue(o2);
                        UInt64 end = iDatAddressEnd.GetValue(o2);
                        _temp_list_2.Add(o2);
                        Boolean foundone = false;
                        do
                        {
                            foundone = false;
                            foreach (IObjectBase o1 in eNFirst)
                            {
                                UInt64 startAddress = iDatAddress.GetValue(o1);
                                UInt64 EndAddress = iDatAddressEnd.GetValue(o1);
                                if ((start <= EndAddress) && (startAddress <= end))
                                    if ((start > startAddress) || (end < EndAddress))
                                    {
                                        if ((start <= EndAddress) && (startAddress <= end))
                                        {
                                            if ((start > startAddress) && (end < EndAddress))
                                            {
                                                _temp_list_2.Add(o1);
                                                start = startAddress;
                                                end = EndAddress;
                                                foundone = true;
                                                break;
                                            }
                                            else if (start <= startAddress) // second is concatenating first at the End. 
                                            {
                                                _temp_list_2.Add(o1);
                                                end = EndAddress;
                                                foundone = true;
                                                break;  // fits
                                            }
                                            else  // second is concatenating first at the Start.
                                            {
                                                _temp_list_2.Add(o1);
                                                start = startAddress;
                                                foundone = true;
                                                break;  // fits
                                            }
                                        }
                                    }
                            }
                        } while (foundone);
                        if (1 < _temp_list_2.Count)
                            _temp_list.Add(GenratorFunctor.Invoke(start, end, _temp_list_2));
                    }
                }
            }

            if (Segmentable.FilterFlags.ExtendConcatenating == (Filter & Segmentable.FilterFlags.ExtendConcatenating))
            {
                // Tracks every object already placed in a chain, whether as a seed or as a link.
                // It is shared by the First and Second passes, so each object joins at most one
                // chain overall. A seed that found no partner is also marked and is skipped when
                // the other pass tries to link it.
                List<IObjectBase> _temp_list_3 = new List<IObjectBase>();
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    UInt64 address1 = 0;
                    UInt64 endAddress = 0;
                    foreach (IObjectBase o1 in eNFirst)
                    {
                        _temp_list_2 = new List<IObjectBase>();
                        if (!_temp_list_3.Contains(o1))
                        {
                            Boolean foundone = true;
                            _temp_list_3.Add(o1);
                            _temp_list_2.Add(o1);
                            address1 = iDatAddress.GetValue(o1);
                            // Ends are held exclusive here (end + 1), so adjacency becomes a plain
                            // equality. For example, [10,19] gives address1 10 and endAddress 20.
                            endAddress = iDatAddressEnd.GetValue(o1) + 1;
                            while (foundone)
                            {
                                foundone = false;
                                foreach (IObjectBase o2 in eNSlave)
                                {
                                    if (!_temp_list_3.Contains(o2))
                                    {
                                        // A slave object that starts exactly at the exclusive end
                                        // is appended after the chain, and the end moves to its
                                        // own end + 1. The chain can link only slave objects to a
                                        // first seed, never other first objects.
                                        if (iDatAddress.GetValue(o2) == endAddress)
                                        {
                                            _temp_list_3.Add(o2);
                                            _temp_list_2.Add(o2);
                                            endAddress = iDatAddressEnd.GetValue(o2) + 1;
                                            foundone = true;
                                        }
                                        else if ((iDatAddressEnd.GetValue(o2) + 1) == address1)
                                        {
                                            // A slave object whose exclusive end equals the chain
                                            // start is prepended, so _temp_list_2 stays in address
                                            // order. Several links can be made in one pass, and
                                            // the while loop repeats until a full pass links
                                            // nothing.
                                            _temp_list_3.Add(o2);
                                            _temp_list_2.Insert(0, o2);
                                            address1 = iDatAddress.GetValue(o2);
                                            foundone = true;
                                        }
                                    }
                                }
                            }
                            // Converts back to an inclusive end. For example, seed [10,19] with
                            // slaves [20,29] and [0,9] ends with address1 0 and endAddress 30, so
                            // the generator gets (0, 29, [[0,9], seed, [20,29]]).
                            if (1 < _temp_list_2.Count)
                                _temp_list.Add(GenratorFunctor.Invoke(address1, endAddress - 1, _temp_list_2));
                        }
                    }
                }
                // Mirror pass seeded from the slave objects. Because _temp_list_3 is kept, every
                // object consumed by the First pass, including a lone seed, is skipped here.
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    UInt64 address2 = 0;
                    UInt64 endAddress = 0;
                    foreach (IObjectBase o2 in eNSlave)
                    {
                        _temp_list_2 = new List<IObjectBase>();
                        if (!_temp_list_3.Contains(o2))
                        {
                            Boolean foundone = true;
                            _temp_list_3.Add(o2);
                            _temp_list_2.Add(o2);
                            address2 = iDatAddress.GetValue(o2);
                            endAddress = iDatAddressEnd.GetValue(o2) + 1;
                            while (foundone)
                            {
                                foundone = false;
                                foreach (IObjectBase o1 in eNFirst)
                                {
                                    if (!_temp_list_3.Contains(o1))
                                    {
                                        if (iDatAddress.GetValue(o1) == endAddress)
                                        {
                                            _temp_list_3.Add(o1);
                                            _temp_list_2.Add(o1);
                                            endAddress = iDatAddressEnd.GetValue(o1) + 1;
                                            foundone = true;
                                        }
                                        else if ((iDatAddressEnd.GetValue(o1) + 1) == address2)
                                        {
                                            _temp_list_3.Add(o1);
                                            _temp_list_2.Insert(0, o1);
                                            address2 = iDatAddress.GetValue(o1);
                                            foundone = true;
                                        }
                                    }
                                }
                            }
                            if (1 < _temp_list_2.Count)
                                _temp_list.Add(GenratorFunctor.Invoke(address2, endAddress - 1, _temp_list_2));
                        }
                    }
                }
            }
            // For each object overlapped by at least one object of the other set, generates
            // objects for the parts of its range that no overlapping object covers. An object
            // covered completely yields nothing.
            if (Segmentable.FilterFlags.ReduceTouching == (Filter & Segmentable.FilterFlags.ReduceTouching))
            {
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    foreach (IObjectBase o1 in eNFirst)
                    {
                        UInt64 startAddress = iDatAddress.GetValue(o1);
                        UInt64 EndAddress = iDatAddressEnd.GetValue(o1);
                        _temp_list_2 = new List<IObjectBase>();
                        _temp_list_2.Add(o1);
                        // The overlap set is computed once against the whole other set. It is
                        // passed to the splitting helper in place of the full set, so the
                        // recursion only looks among these candidates.
                        IEnumerable<IObjectBase> over = OverlayingSegments(iDatAddress, iDatAddressEnd, o1, eNSlave);
                        if (over.Any())
                        {
                            // The helper receives the object as its first source, and the sources
                            // grow with every overlapping object cut away on the way to each
                            // piece.
                            _temp_list.AddRange(GenerateObjectsForNonTouchingAreas(startAddress, EndAddress, o1, over, _temp_list_2, iDatAddress, iDatAddressEnd, GenratorFunctor));
                        }
                    }
                }
                if (Segmentable.FilterFlags.Second == (Filter & Segmentable.FilterFlags.Second))
                {
                    foreach (IObjectBase o2 in eNSlave)
                    {
                        UInt64 startAddress = iDatAddress.GetValue(o2);
                        UInt64 EndAddress = iDatAddressEnd.GetValue(o2);
                        _temp_list_2 = new List<IObjectBase>();
                        _temp_list_2.Add(o2);
                        IEnumerable<IObjectBase> over = OverlayingSegments(iDatAddress, iDatAddressEnd, o2, eNFirst);
                        if (over.Any())
                        {
                            _temp_list.AddRange(GenerateObjectsForNonTouchingAreas(startAddress, EndAddress, o2, over, _temp_list_2, iDatAddress, iDatAddressEnd, GenratorFunctor));
                        }
                    }
                }
            }
            if (Segmentable.FilterFlags.Move == (Filter & Segmentable.FilterFlags.Move))
            {
                // Maps each slave object (a container) to a cursor: the next free address inside
                // it, starting at its own start. Dictionary.Add throws ArgumentException if
                // eNSlave yields the same object twice.
                Dictionary<IObjectBase, UInt64> _memory = new Dictionary<IObjectBase, UInt64>();
                foreach (IObjectBase o1 in eNSlave)
                {
                    _memory.Add(o1, iDatAddress.GetValue(o1));
                }
                // Only the First direction is implemented for Move; a Second flag adds nothing
                // here.
                if (Segmentable.FilterFlags.First == (Filter & Segmentable.FilterFlags.First))
                {
                    foreach (IObjectBase o1 in eNFirst)
                    {
                        foreach (IObjectBase o2 in eNSlave)
                        {
                            // This is end minus start, one less than the inclusive size. For
                            // example, [0,9] gives 9, and in container [100,200] it produces
                            // [100,109] and moves the cursor past it, to 110.
                            UInt64 length1 = iDatAddressEnd.GetValue(o1) - iDatAddress.GetValue(o1);
                            // Remaining span from the cursor to the container end, measured the
                            // same way as length1. When a container is exactly full, the cursor is
                            // end + 1 and this unsigned subtraction wraps to a huge value. The
                            // cursor test in the next condition rejects that case before length2
                            // is trusted.
                            UInt64 length2 = iDatAddressEnd.GetValue(o2) - _memory[o2];
                            if (_memory[o2] <= iDatAddressEnd.GetValue(o2) && length2 >= length1)
                            {
                                List<IObjectBase> _source = new List<IObjectBase>();
                                _source.Add(o1);
                                // First fit: each first object is placed in the earliest container
                                // in eNSlave order that still has room. A first object that fits
                                // nowhere produces no output, and the generated object lists only
                                // that first object as its source.
                                _temp_list.Add(GenratorFunctor.Invoke(_memory[o2], _memory[o2] + length1, _source));
                                _memory[o2] += length1 + 1;
                                // Stops after one placement so a first object is never copied into
                                // two containers.
                                break;
                            }
                        }
                    }
                }
            }
            return _temp_list;
        }

        /// <summary>
        /// Keeps each first object whose [start, end] exactly equals that of some second object. A
        /// first object with several equal partners is still added once because of the break.
        /// </summary>
        public static IEnumerable<IObjectBase> FilterIntersectingSet(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSecond, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            foreach (IObjectBase iO1 in eNFirst)
                foreach (IObjectBase iO2 in eNSecond)
                    if ((iDatAddress.GetValue(iO1) == iDatAddress.GetValue(iO2)) && (iDatAddressEnd.GetValue(iO1) == iDatAddressEnd.GetValue(iO2)))
                    {
                        _temp_list.Add(iO1);
                        break;
                    }

            return _temp_list;
        }

        /// <summary>
        /// Complement of FilterIntersectingSet: keeps each first object with no exact [start, end]
        /// match in eNSecond. If eNSecond is empty, every first object is kept.
        /// </summary>
        public static IEnumerable<IObjectBase> FilterIntersectingSetInv(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSecond, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            Boolean _found;
            foreach (IObjectBase iO1 in eNFirst)
            {
                _found = false;
                foreach (IObjectBase iO2 in eNSecond)
                    if ((iDatAddress.GetValue(iO1) == iDatAddress.GetValue(iO2)) && (iDatAddressEnd.GetValue(iO1) == iDatAddressEnd.GetValue(iO2)))
                    {
                        _found = true;
                        break;
                    }
                if (!_found)
                    _temp_list.Add(iO1);
            }

            return _temp_list;
        }

        /// <summary>
        /// Keeps each first object that shares at least one address with some second object. Ranges
        /// overlap when either one's start lies inside the other, so [10,20] and [20,30] touch at
        /// 20, but [10,19] and [20,30] do not.
        /// </summary>
        public static IEnumerable<IObjectBase> FilterTouchingSet(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSecond, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            foreach (IObjectBase iO1 in eNFirst)
                foreach (IObjectBase iO2 in eNSecond)
                    if (
                        ((iDatAddress.GetValue(iO1) >= iDatAddress.GetValue(iO2)) && (iDatAddress.GetValue(iO1) <= iDatAddressEnd.GetValue(iO2)))
                        ||
                        ((iDatAddress.GetValue(iO2) >= iDatAddress.GetValue(iO1)) && (iDatAddress.GetValue(iO2) <= iDatAddressEnd.GetValue(iO1)))
                        )
                    {
                        _temp_list.Add(iO1);
                        break;
                    }

            return _temp_list;
        }

        /// <summary>
        /// Complement of FilterTouchingSet: keeps first objects that share no address with any
        /// second object, including every first object when eNSecond is empty.
        /// </summary>
        public static IEnumerable<IObjectBase> FilterTouchingSetInv(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSecond, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            Boolean _found;
            foreach (IObjectBase iO1 in eNFirst)
            {
                _found = false;
                foreach (IObjectBase iO2 in eNSecond)
                    if (
                        ((iDatAddress.GetValue(iO1) >= iDatAddress.GetValue(iO2)) && (iDatAddress.GetValue(iO1) <= iDatAddressEnd.GetValue(iO2)))
                        ||
                        ((iDatAddress.GetValue(iO2) >= iDatAddress.GetValue(iO1)) && (iDatAddress.GetValue(iO2) <= iDatAddressEnd.GetValue(iO1)))
                        )
                    {
                        _found = true;
                        break;
                    }
                if (!_found)
                    _temp_list.Add(iO1);
            }

            return _temp_list;
        }

        /// <summary>
        /// Keeps each first object that sits directly next to some second object, on either side,
        /// without any gap. Overlapping ranges do not count unless they also happen to be adjacent.
        /// </summary>
        public static IEnumerable<IObjectBase> FilterConcatenate(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSecond, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            UInt64 _1start;
            UInt64 _1end;
            UInt64 _2start;
            UInt64 _2end;
            Boolean _found;
            foreach (IObjectBase iO1 in eNFirst)
            {
                _1start = iDatAddress.GetValue(iO1);
                // Exclusive end, so adjacency is a single equality on each side.
                _1end = iDatAddressEnd.GetValue(iO1) + 1;
                _2start = 0;
                _2end = 0;
                _found = false;
                foreach (IObjectBase iO2 in eNSecond)
                {
                    _2start = iDatAddress.GetValue(iO2);
                    _2end = iDatAddressEnd.GetValue(iO2) + 1;
                    // Example: [10,19] and [20,29] give _1end 20, which equals _2start 20, so they
                    // match. [10,20] and [20,29] give 21 against 20 and 30 against 10, so they do
                    // not.
                    if ((_1end == _2start) || (_2end == _1start))
                    {
                        _found = true;
                        break;
                    }
                }
                if (_found)
                    _temp_list.Add(iO1);
            }

            return _temp_list;
        }

        /// <summary>
        /// Complement of FilterConcatenate: keeps first objects that have no adjacent neighbour in
        /// eNSecond.
        /// </summary>
        public static IEnumerable<IObjectBase> FilterConcatenateInv(IEnumerable<IObjectBase> eNFirst, IEnumerable<IObjectBase> eNSecond, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();
            UInt64 _1start;
            UInt64 _1end;
            UInt64 _2start;
            UInt64 _2end;
            Boolean _found;
            foreach (IObjectBase iO1 in eNFirst)
            {
                _1start = iDatAddress.GetValue(iO1);
                _1end = iDatAddressEnd.GetValue(iO1) + 1;
                _2start = 0;
                _2end = 0;
                _found = false;
                foreach (IObjectBase iO2 in eNSecond)
                {
                    _2start = iDatAddress.GetValue(iO2);
                    _2end = iDatAddressEnd.GetValue(iO2) + 1;
                    if ((_1end == _2start) || (_2end == _1start))
                    {
                        _found = true;
                        break;
                    }
                }
                if (!_found)
                    _temp_list.Add(iO1);
            }

            return _temp_list;
        }

        /// <summary>
        /// Returns the content from the item matching Address onward, treating item i as the value
        /// at the object's start + i. An address outside the object's range gives an empty list.
        /// </summary>
        public static IEnumerable<T> GetContent<T>(IObjectBase iObject, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, UInt64 Address, IEnumerable<T> Content)
        {
            UInt64 offset = 0;

            if (!GetOffset(iObject, iDatAddress, iDatAddressEnd, Address, out offset))
            {
                return new List<T>();
            }

            // Content is materialised into a list before skipping, so the result does not depend
            // on re-enumerating the caller's sequence.
            List<T> _list = new List<T>(Content);

            // Example: object [100,199] with Address 110 skips 10 items. Skip yields nothing if
            // the content has fewer items than the offset.
            return _list.Skip((Int32)offset);
        }

        /// <summary>
        /// Like the first overload, but it also stops after Length items when the object extends
        /// past the requested range. Remaining is then the count of object addresses after the
        /// requested range, and otherwise it is 0.
        /// </summary>
        public static IEnumerable<T> GetContent<T>(IObjectBase iObject, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, UInt64 Address, UInt64 Length, IEnumerable<T> Content, out UInt64 Remaining)
        {
            UInt64 offset = 0;
            // Inclusive last requested address. For example, Address 150 with Length 10 gives 159.
            UInt64 end = Address + Length - 1;
            UInt64 _1end = iDatAddressEnd.GetValue(iObject);

            if (!GetOffset(iObject, iDatAddress, iDatAddressEnd, Address, out offset))
            {
                Remaining = 0;
                return new List<T>();
            }

            List<T> _list = new List<T>(Content);

            // Example: object [100,199], Address 150, Length 10. The offset is 50 and end is 159,
            // so items 50 to 59 are returned and Remaining is 199 - 159 = 40. If the object ended
            // at 159 or earlier, everything from offset 50 would be returned with Remaining 0.
            if (_1end > end)
            {
                Remaining = _1end - end;
                return _list.Skip((Int32)offset).Take((Int32)Length);
            }
            else
            {
                Remaining = 0;
                return _list.Skip((Int32)offset);
            }
        }

        /// <summary>
        /// Recursively removes covered parts from [Address, AddressEnd] and generates one object
        /// for each uncovered piece. Each call cuts away only the first overlapping object it
        /// finds, then recurses on what is left on one or both sides. Sources is copied before it
        /// is extended, so sibling pieces do not share a list.
        /// </summary>
        private static List<IObjectBase> GenerateObjectsForNonTouchingAreas(UInt64 Address, UInt64 AddressEnd, IObjectBase iObject, IEnumerable<IObjectBase> eNSlave, List<IObjectBase> Sources, IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, Func<UInt64, UInt64, List<IObjectBase>, IObjectBase> GenratorFunctor)
        {
            List<IObjectBase> _temp_list = new List<IObjectBase>();

            // Overlap search within the candidate set only, excluding iObject itself.
            IEnumerable<IObjectBase> _list3 = OverlayingSegments(iDatAddress, iDatAddressEnd, Address, AddressEnd, iObject, eNSlave);

            // Base case: nothing covers this piece, so it becomes one generated object with the
            // sources gathered so far.
            if (_list3.Count() == 0)
            {
                _temp_list.Add(GenratorFunctor.Invoke(Address, AddressEnd, Sources));
                return _temp_list;
            }

            // Only the first overlapping object is handled; every path breaks after one iteration.
            // Any other overlapping objects are dealt with by the recursive calls on the remaining
            // pieces.
            foreach (IObjectBase o in _list3)
            {
                
                UInt64 _nAddress = iDatAddress.GetValue(o);
                UInt64 _nEndAdress = iDatAddressEnd.GetValue(o);

                // If the overlapping object covers the whole piece, this test fails and nothing is
                // produced for it.
                if ((_nAddress > Address) || (AddressEnd > _nEndAdress))
                {
                    // The object covers the left part, so only the right remainder [its end + 1,
                    // AddressEnd] is kept. For example, piece [0,99] with o [0,29] leaves [30,99].
                    if (_nAddress <= Address)
                    {
                        List<IObjectBase> __temp_list = new List<IObjectBase>(Sources);
                        __temp_list.Insert(0, o);
                        _temp_list.AddRange(GenerateObjectsForNonTouchingAreas(_nEndAdress + 1, AddressEnd, iObject, eNSlave, __temp_list, iDatAddress, iDatAddressEnd, GenratorFunctor));
                        break;
                    }
                    else if (_nEndAdress >= AddressEnd)
                    {
                        // The object covers the right part, so only [Address, its start - 1] is
                        // kept. Its start is above Address here, so the subtraction cannot go
                        // below zero.
                        List<IObjectBase> __temp_list = new List<IObjectBase>(Sources);
                        __temp_list.Add(o);
                        _temp_list.AddRange(GenerateObjectsForNonTouchingAreas(Address, _nAddress - 1, iObject, eNSlave, __temp_list, iDatAddress, iDatAddressEnd, GenratorFunctor));
                        break;
                    }
                    else
                    {
                        // The object lies strictly inside, so both sides survive. For example,
                        // piece [0,99] with o [20,29] recurses on [0,19] and [30,99], and both
                        // calls share the same extended source list.
                        List<IObjectBase> __temp_list = new List<IObjectBase>(Sources);
                        __temp_list.Insert(0, o);
                        _temp_list.AddRange(GenerateObjectsForNonTouchingAreas(Address, _nAddress - 1, iObject, eNSlave, __temp_list, iDatAddress, iDatAddressEnd, GenratorFunctor));
                        _temp_list.AddRange(GenerateObjectsForNonTouchingAreas(_nEndAdress + 1, AddressEnd, iObject, eNSlave, __temp_list, iDatAddress, iDatAddressEnd, GenratorFunctor));
                        break;
                    }
                }
                // Reached when the first overlapping object covers the whole piece, which leaves
                // it with no uncovered area.
                break;
            }

            return _temp_list;
        }

        /// <summary>
        /// Convenience overload that takes the range from the object itself.
        /// </summary>
        private static List<IObjectBase> OverlayingSegments(IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, IObjectBase iObject, IEnumerable<IObjectBase> Content)
        {
            return OverlayingSegments(iDatAddress, iDatAddressEnd, iDatAddress.GetValue(iObject), iDatAddressEnd.GetValue(iObject), iObject, Content);
        }

        /// <summary>
        /// Returns objects from Content whose start or end lies inside [Address1, AddressEnd1],
        /// with inclusive bounds, or that starts before the range and ends after it.
        /// </summary>
        private static List<IObjectBase> OverlayingSegments(IDataAccessor<UInt64> iDatAddress, IDataAccessor<UInt64> iDatAddressEnd, UInt64 Address1, UInt64 AddressEnd1, IObjectBase iObject, IEnumerable<IObjectBase> Content)
        {
            List<IObjectBase> _list = new List<IObjectBase>();
            UInt64 _0start;
            UInt64 _0end;

            foreach (IObjectBase o in Content)
            {
                // Skips the object being compared and any object already collected, so duplicates
                // in Content appear only once.
                if ((iObject != o) && (!_list.Contains(o)))
                {
                    _0start = iDatAddress.GetValue(o);
                    _0end = iDatAddressEnd.GetValue(o);
                    // Example: with the range [10,20], [5,12] matches by its end, [15,30] matches
                    // by its start, and [0,50] matches by spanning, while [21,30] does not match.
                    if (((_0start >= Address1) && (_0start <= AddressEnd1))
                        ||
                        ((_0end >= Address1) && (_0end <= AddressEnd1))
                        ||
                        ((_0start <= Address1) && (_0end >= AddressEnd1))
                        )
                    {
                        _list.Add(o);
                    }
                }
            }
            return _list;
        }

        /// <summary>
        /// Bit flags meant to be combined. First and Second choose the direction, the 0x10 to
        /// 0x1000 bits choose selection or building stages, and Regenerate sits in a high bit.
        /// Every building stage needs a non-null generator in Filter.
        /// </summary>
        [Flags()]
        public enum FilterFlags
        {
            None = 0x00000000,
            First = 0x00000001,
            Second = 0x00000002,
            IntersectingSet = 0x00000010,
            IntersectingSetInv = 0x00000020,
            TouchingSet = 0x00000040,
            TouchingSetInv = 0x00000080,
            ExtendTouching = 0x00000100,
            ReduceTouching = 0x00000200,
            Move = 0x00000400,
            Concatenate = 0x00000800,
            ConcatenateInv = 0x00001000,
            ExtendConcatenating = 0x00002000,
            Regenerate = 0x10000000
        }
    }
}
