/*
 * Implements a resumable depth-first search over a relation accessor: each read of TopNodes or
 * call to Children returns the root-first path to the next object that a check functor accepts.
 * Children always starts a new RecursionSearch, from the top nodes or from the given object, while
 * TopNodes continues whatever search is stored. RecursionSearch keeps a stack of RecursionLevel
 * frames, one array snapshot per level it descended into, plus a black list of objects already
 * expanded. It walks forward in pre-order or backward in the mirrored order. Caller functors
 * decide, per call, whether to skip the current match, search backward or rebuild the black list.
 */
namespace torneTec.EIF.Datamanager.Base.Relation
{
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data;
using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Tools;
using torneTec.EIF.Messages.Definitions;

#endregion

///<summary>
/// A search class for recursive relation iterating through all children on accessing the top nodes. 
/// If a functor is parsed to class <see cref="SearchRecursiveAccessor"/> the element in the iteration are filtered by this functor.
/// </summary>
///<remarks>
/// Only filtering is applicable. Fiuther operations are not provided for time efficience.
///</remarks>  
public class SearchRecursiveAccessor : DecoratorRelationAccessor
{
    /// <summary>
    /// Read only in InitMembers, to look up the progress sink.
    /// </summary>
    Container Handle;
    IRelationAccessor iRelBase;
    /// <summary>
    /// Predicate that ends a search step when it returns true for the object just reached.
    /// </summary>
    Func<IObjectBase, bool> CheckFunctor;
    /// <summary>
    /// These three are evaluated on every search call, not once, so callers can change direction or
    /// skipping between calls.
    /// </summary>
    Func<bool> ProvideNextFunctor;
    Func<bool> ProvideBackwardFunctor;
    Func<bool> ProvideFlushFunctor;
    IFMessagesProgress iMessageProgress;
    /// <summary>
    /// Holds traversal state between calls; replaced by every FindFirst, so a Children call
    /// discards the position that TopNodes would have resumed.
    /// </summary>
    RecursionSearch RecursionSearchObject;
    /// <summary>
    /// Progress sink used when the handle holds none.
    /// </summary>
    static IFMessagesProgress IFMessagesProgressDefault = new MessagesProgressDefault();
    /// <summary>
    /// The constructor's switch treats the result of CheckArgumentSchema as an index into these
    /// rows, so row order fixes the case numbers.
    /// </summary>
    Type[][] ArgumentSchema = new Type[][] {
                                                new Type[]{typeof(Container), typeof(IRelationAccessor), typeof(Func<IObjectBase, bool>)},
                                                new Type[]{typeof(Container), typeof(IRelationAccessor), typeof(Func<IObjectBase, bool>), typeof(bool)},
                                                new Type[]{typeof(Container), typeof(IRelationAccessor), typeof(Func<IObjectBase, bool>), typeof(Func<bool>)},
                                                new Type[]{typeof(Container), typeof(IRelationAccessor), typeof(Func<IObjectBase, bool>), typeof(Func<bool>), typeof(Func<bool>)},
                                                new Type[]{typeof(Container), typeof(IRelationAccessor), typeof(Func<IObjectBase, bool>), typeof(Func<bool>), typeof(Func<bool>), typeof(Func<bool>)},
                                            };

    /// <summary>
    /// Any argument list matching none of the rows throws NotSupportedException.
    /// </summary>
    public SearchRecursiveAccessor(IList args)
    {
        switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
        {
            case 0: // (Container handle, IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor)
                // Without a next functor, every call skips the current match and moves on;
                // backward search and flushing are off.
                InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<IObjectBase, bool>)args[2],
                            () => true, ()=> false, ()=>false);
                break;

            // The lambda reads args[3] on each call instead of copying it, so the value comes from
            // the list as it is at search time.
            case 1: // (Container handle, IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor, bool NextAccess)
                InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<IObjectBase, bool>)args[2],
                            () => (bool)args[3], ()=> false, ()=>false);
                break;

            case 2: // (Container handle, IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor, Func<bool> ProvideNextFunctor)
                InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<IObjectBase, bool>)args[2],
                            (Func<bool>)args[3], ()=> false, ()=>false);
                break;

            case 3:// (Container handle, IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor, Func<bool> ProvideNextFunctor, Func<bool> ProvideBackwardFunctor)
                InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<IObjectBase, bool>)args[2],
                            (Func<bool>)args[3], (Func<bool>)args[4], ()=>false);
                break;

            case 4:// (Container handle, IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor, Func<bool> ProvideNextFunctor, Func<bool> ProvideBackwardFunctor, Func<bool> ProvideFlushFunctor)
                InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<IObjectBase, bool>)args[2],
                            (Func<bool>)args[3], (Func<bool>)args[4], (Func<bool>)args[5]);
                break;

            default:
                throw new NotSupportedException();
        }
    }

    void InitMembers(Container handle, IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor, Func<bool> ProvideNextFunctor, Func<bool> ProvideBackwardFunctor, Func<bool> ProvideFlushFunctor)
    {
        Handle = handle;
        this.iRelBase = iRelBase;
        this.CheckFunctor = CheckFunctor;
        this.ProvideNextFunctor = ProvideNextFunctor;
        this.ProvideBackwardFunctor = ProvideBackwardFunctor;
        this.ProvideFlushFunctor = ProvideFlushFunctor;
        // Falls back to the shared default sink when the handle supplies no progress interface.
        iMessageProgress = handle.Get<IFMessagesProgress>() ?? IFMessagesProgressDefault;
        Decorated = iRelBase;
    }
    
    ///<summary>
    /// Finds the next top node of <see cref="SearchRecursiveAccessor.CheckFunctor"/>.
    ///</summary>
    ///<remarks>
    /// Searching is started reverse, if the backward functor returns true.
    ///</remarks>
    public override IEnumerable<IObjectBase> TopNodes
    {
        get
        {
            // Reuses the search state left by the last Children call; with none yet, a new search
            // starts from the wrapped accessor's top nodes.
            if (RecursionSearchObject == null)
                return FindFirst(base.TopNodes);
            // The backward functor is read before the next functor (inside FindNext), so both are
            // consulted exactly once per access.
            bool Reverse = ProvideBackwardFunctor();
            return FindNext(Reverse);
        }
    }

    #region IForest<IObjecBase) Implementation

    /// <summary>
    /// Finds the next child of <see cref="SearchRecursiveAccessor.CheckFunctor"/> recursive through all hierarchy levels..
    /// </summary>
    ///<param name="t">The matching object from last search is <code>null</code>.</param>
    ///<remarks>
    /// Searching is started reverse, if the backward functor returns true.
    ///</remarks>
    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
        // A null object restarts from the top nodes; any other object becomes the only root, so
        // the search covers it and its descendants.
        if (t == null)
            return FindFirst(base.TopNodes);
        return FindFirst(new List<IObjectBase>{t});
    }
    #endregion

    #region Find Methods


    /// <summary>
    /// Each call builds a new RecursionSearch, resetting the black list and the position.
    /// </summary>
    private IEnumerable<IObjectBase> FindFirst(IEnumerable<IObjectBase> eN)
    {
        bool Reverse = ProvideBackwardFunctor();
        RecursionSearchObject = new RecursionSearch(eN, iRelBase, CheckFunctor, ProvideFlushFunctor, iMessageProgress);
        return FindNext(Reverse);
    }

    /// <summary>
    /// The next functor's result becomes SkipCurrent: true moves past the last match, false returns
    /// it again while it still matches.
    /// </summary>
    private IEnumerable<IObjectBase> FindNext(bool Reverse)
    {
        if(Reverse)
            return RecursionSearchObject.GetPrevMatching(ProvideNextFunctor());
        else
            return RecursionSearchObject.GetNextMatching(ProvideNextFunctor());
    }
    #endregion

    /// <summary>
    /// Stateful cursor over the tree; Current is the deepest level on the path and iObjectCurrent
    /// the last object visited.
    /// </summary>
    class RecursionSearch
    {
        /// <summary>
        /// Interval in milliseconds between progress messages; none is sent during the first
        /// interval of a call.
        /// </summary>
        const int TimePeriod = 867;
        RecursionLevel Current = null;
        IObjectBase iObjectCurrent = null;
        Func<IObjectBase, bool> MatchingFunctor;
        Func<bool> FlushFunctor;
        /// <summary>
        /// Objects whose children were already pushed as a level; they are not expanded again,
        /// which stops revisits and cycles.
        /// </summary>
        List<IObjectBase> BlackList = new List<IObjectBase>();
        IRelationAccessor iRelChildren;
        IEnumerable<IObjectBase> iEnCurrent;
        System.Diagnostics.Stopwatch TimeWatch = new System.Diagnostics.Stopwatch();
        long TimeCurrent = 0;
        long TimeNext = 1000;
        IFMessagesProgress iMessageProgress;
        /// <summary>
        /// -2 means no progress handle is held.
        /// </summary>
        int MessageHandle = -2;
        /// <summary>
        /// Total progress range; split among levels by RecursionLevel.
        /// </summary>
        int StepSizeMax = 100000;
        
        public RecursionSearch(IEnumerable<IObjectBase> iEnCurrent, IRelationAccessor iRelChildren, Func<IObjectBase, bool> MatchingFunctor, Func<bool> FlushFunctor, IFMessagesProgress iMessageProgress)
        {
            this.MatchingFunctor = MatchingFunctor;
            this.FlushFunctor = FlushFunctor;
            this.iRelChildren = iRelChildren;
            this.iEnCurrent = iEnCurrent;
            this.iMessageProgress = iMessageProgress ?? IFMessagesProgressDefault;
        }

        /// <summary>
        /// Forward pre-order step: an object is tested when reached, and its children are visited
        /// on the following iteration. Example: top nodes [A, B], A has children [A1, A2], only A2
        /// matches. A is tested and fails, A is blacklisted and [A1, A2] is pushed, A1 fails, A2
        /// matches, and the result is [A, A2].
        /// </summary>
        public IEnumerable<IObjectBase> GetNextMatching(bool SkipCurrent)
        {
            bool Match = true;

            // Timing restarts on each call, so progress covers only this call.
            TimeWatch.Restart();
            TimeCurrent = 0;
            TimeNext = TimeCurrent + TimePeriod;

            // Flushing keeps only the current path's ancestors blacklisted, so subtrees already
            // passed can be entered again.
            if(FlushFunctor())
            {
                BlackList.Clear();
                if(Current != null)
                {
                    BlackList.AddRange(Current.GetObjectStack());
                    if(BlackList.Count > 0)
                        BlackList.RemoveAt(BlackList.Count - 1);    // Last object is always the current root
                }
            }

            if (Current == null)
                Current = new RecursionLevel(iEnCurrent, StepSizeMax);

            // Returns the previous match unchanged when skipping is off and it still passes the
            // check.
            if (iObjectCurrent != null && !SkipCurrent && MatchingFunctor(iObjectCurrent))
                return Current.GetObjectStack();

            do
            {
                // Descends into the object visited on the previous iteration, which is why a node
                // is tested before its children.
                if(iObjectCurrent != null && !BlackList.Contains(iObjectCurrent))
                {
                    var eN = iRelChildren.Children(iObjectCurrent);
                    if (eN.Any())
                    {
                        BlackList.Add(iObjectCurrent); 
                        Current = new RecursionLevel(eN, Current);
                    }
                }

                // A null result means this level is used up; the level resets its index, and
                // control moves back to its parent.
                iObjectCurrent = Current.GetNextObject();
                if(iObjectCurrent == null)
                {
                    Current = Current.GetParent();
                    if(Current == null)
                        break;
                    // A parent level whose subtree held a match loses its blacklist entry so a
                    // later pass may enter it again; subtrees without a match stay blacklisted.
                    if (Current.Found)
                        BlackList.Remove(Current.iObjectCurrent);
                    // Clearing iObjectCurrent makes the next iteration skip expansion and fetch
                    // the parent's next sibling.
                    iObjectCurrent = null;  // This prevents multiple match search in the same parent
                    Match = true;
                }
                else
                {
                    // Match is inverted: the loop runs while the object fails the check.
                    Match = !MatchingFunctor(iObjectCurrent);
                    Current.Found = !Match || Current.Found;

                    TimeCurrent = TimeWatch.ElapsedMilliseconds;
                    if (TimeCurrent > TimeNext)
                    {
                        TimeNext = TimeCurrent + TimePeriod;
                        // The progress handle is requested lazily, only once the first interval
                        // has passed.
                        if (-2 == MessageHandle)
                            MessageHandle = iMessageProgress.GetProgressHandle("Base.SearchRecursive", StepSizeMax);
                        iMessageProgress.AddMessage(MessageHandle, Current.GetProgressLevel(), "torneTec.EIF.Datahandler.Base.Progress.SearchRecursive.Progress", "Searching ... ({0} ms)", new object[] { TimeCurrent });
                    }
                }
            }while(Match);

            if(-2 != MessageHandle)
            {
                iMessageProgress.ReleaseProgressHandle(MessageHandle);
                MessageHandle = -2;
            }

            if(Current != null)
                return Current.GetObjectStack();

            // Returns a one-element array holding null to signal that the tree is exhausted. With
            // Current now null, the next call rebuilds the root level and wraps around to the
            // first top node.
            return new IObjectBase[1];
        }

        /// <summary>
        /// Mirror of GetNextMatching: it moves from the last object backward and first descends to
        /// the deepest last descendant, so children are tested before their parent. With the tree
        /// above and only A1 matching, B fails, A is expanded down to A2, A2 fails, then A1 matches
        /// and [A, A1] is returned.
        /// </summary>
        public IEnumerable<IObjectBase> GetPrevMatching(bool SkipCurrent)
        {
            bool Match = true;

            TimeWatch.Restart();
            TimeCurrent = 0;
            TimeNext = TimeCurrent + TimePeriod;

            if(FlushFunctor())
            {
                BlackList.Clear();
                if (Current != null)
                {
                    BlackList.AddRange(Current.GetObjectStack());
                    if (BlackList.Count > 0)
                        BlackList.RemoveAt(BlackList.Count - 1);    // Last object is always the current root
                }
                
            }

            if (Current == null)
                Current = new RecursionLevel(iEnCurrent, StepSizeMax);

            if (iObjectCurrent != null && !SkipCurrent && MatchingFunctor(iObjectCurrent))
                return Current.GetObjectStack();

            do
            {
                iObjectCurrent = Current.GetPrevObject();
                if(iObjectCurrent == null)
                {
                    Current = Current.GetParent();
                    if(Current == null)
                        break;
                    if (Current.Found)
                        BlackList.Remove(Current.iObjectCurrent);
                    iObjectCurrent = Current.iObjectCurrent;    // To find means to parent again
                    Match = true;
                }
                else
                {
                    var eN = iRelChildren.Children(iObjectCurrent);
                    // Keeps pushing the last child's level until it reaches an object with no
                    // children or one already blacklisted; only that object is then tested.
                    while(eN.Any() && !BlackList.Contains(iObjectCurrent) && iObjectCurrent != null)
                    {
                        BlackList.Add(iObjectCurrent); 
                        Current = new RecursionLevel(eN, Current);
                        iObjectCurrent = Current.GetPrevObject();
                        eN = iRelChildren.Children(iObjectCurrent);
                    }
                }

                if(iObjectCurrent != null)
                {
                    Match = !MatchingFunctor(iObjectCurrent);

                    Current.Found = !Match || Current.Found;

                    TimeCurrent = TimeWatch.ElapsedMilliseconds;
                    if (TimeCurrent > TimeNext)
                    {
                        TimeNext = TimeCurrent + TimePeriod;
                        if (-2 == MessageHandle)
                            MessageHandle = iMessageProgress.GetProgressHandle("Base.SearchRecursive", StepSizeMax);
                        iMessageProgress.AddMessage(MessageHandle, Current.GetProgressLevel(), "torneTec.EIF.Datahandler.Base.Progress.SearchRecursive.Progress", "Searching ... ({0} ms)", new object[] { TimeCurrent });
                    }
                }
            }while(Match);

            if(-2 != MessageHandle)
            {
                iMessageProgress.ReleaseProgressHandle(MessageHandle);
                MessageHandle = -2;
            }

            if (Current != null)
                return Current.GetObjectStack();

            return new IObjectBase[1];
        }
    }

    /// <summary>
    /// One level of the traversal stack, working on an array snapshot of the objects passed in, so
    /// changes to the source after construction are not seen.
    /// </summary>
    class RecursionLevel
    {
        IObjectBase[] Objects;
        RecursionLevel Prev = null;
        public int index = 0, max, level;
        int ProgressStep;
        int Progress;
        bool FirstRun;
        public bool Found = false;
        public IObjectBase iObjectCurrent;

        public RecursionLevel(IEnumerable<IObjectBase> eNCurrent, int ProgessStepsMax)
        {
            Objects = eNCurrent.ToArray();
            max = Objects.Length;
            level = 0;
            // Divides the progress range evenly over the top nodes; for example, 4 nodes give a
            // step of 25000.
            ProgressStep = max > 0 ? ProgessStepsMax / max : 0;
            Progress = 0;
            FirstRun = true;
        }

         public RecursionLevel(IEnumerable<IObjectBase> eNCurrent, RecursionLevel Prev)
        {
            this.Prev = Prev;
            Objects = eNCurrent.ToArray();
            max = Objects.Length;
            level = Prev.level + 1;
            // Assumes max is above zero, which holds because callers push a level only after
            // eN.Any(). With a parent step of 25000 and 5 children, the step is 5000; integer
            // division lets deep levels reach 0.
            ProgressStep =  Prev.ProgressStep / max;
            // Starts from the parent's progress at the moment of descending, so child progress
            // falls within the parent's current slot.
            Progress = Prev.GetProgressLevel();
            FirstRun = true;
        }

        /// <summary>
        /// FirstRun keeps the first call from advancing, so it returns Objects[0]. Once the level
        /// is used up, it resets so the same level can be walked again.
        /// </summary>
        public IObjectBase GetNextObject()
        {
            if (!FirstRun)
                index++;
            FirstRun = false;
            if (index < max)
            {
                iObjectCurrent = Objects[index];
                return iObjectCurrent;
            }
            index = 0;
            FirstRun = true;

            return null;
        }

        /// <summary>
        /// The first call starts at the last element. Because index is shared with GetNextObject,
        /// switching direction mid-level goes on from the current position.
        /// </summary>
        public IObjectBase GetPrevObject()
        {
            if (FirstRun)
            {
                index = max - 1;
                FirstRun = false;
            }
            else
                index--;
            if (index >= 0)
            {
                iObjectCurrent = Objects[index];
                return iObjectCurrent;
            }
            index = 0;
            FirstRun = true;

            return null;
        }

        /// <summary>
        /// Passes Found up one level, so an ancestor learns that its subtree held a match.
        /// </summary>
        public RecursionLevel GetParent()
        {
            if(Prev == null)
                return null;

            if (Found)
                Prev.Found = true;

            return Prev;
        }

        /// <summary>
        /// Builds the path root-first: the top-level object first and this level's current object
        /// last.
        /// </summary>
        public List<IObjectBase> GetObjectStack()
        {
            RecursionLevel Current = this;

            List<IObjectBase> ReturnList = new List<IObjectBase>();
            ReturnList.Add(Current.iObjectCurrent);
            while((Current = Current.Prev) != null)
                ReturnList.Insert(0, Current.iObjectCurrent);

            return ReturnList;
        }

        /// <summary>
        /// Example: Progress 50000, index 3 and step 5000 give 65000.
        /// </summary>
        public int GetProgressLevel()
        {
            return Progress + index * ProgressStep;
        }
    }
}
}
