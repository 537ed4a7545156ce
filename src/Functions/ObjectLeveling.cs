/*
 * Works out which nodes of a hierarchy lie between two neighbouring objects of a filtered
 * sequence, using named relation accessors from the container's Access. With no follower, the
 * range starts at the last filtered object. When the follower is first in the list, the range ends
 * at the first filtered object. Otherwise it climbs from the follower and its predecessor to a
 * shared parent and returns the top nodes of a "torneTec_EIF_Area" accessor built between their
 * ancestors.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Datamanager.Base.DataAccessor;
using torneTec.EIF.Datamanager.Base.Relation;

namespace torneTec.EIF.Datamanager.Base.Functions {
public class ObjectLeveling {
	
	public static IEnumerable<IObjectBase> GetObjectsOnLowestLevel(
		Container Handle,
		IEnumerable<IObjectBase> eNFiltered, 
		IEnumerable<IObjectBase> eNUnfiltered,
		IRelationAccessor iRelChildren,
		IRelationAccessor iRelParent,
		IObjectBase iObjectFollower) {
		Access access = Handle.Get<Access> ();
		// An empty filtered sequence returns the unfiltered one unchanged.
		if (!eNFiltered.Any ()) {
			return eNUnfiltered;
		}
		if (iObjectFollower == null) {
			IRelationAccessor topNodesRelAccessor = access.DataAspect.GetRelationAccessor ("torneTec_EIF_TopNodesConstant", Handle, eNUnfiltered);
			IRelationAccessor iRelFilterLevel = access.DataAspect.GetRelationAccessor ("torneTec_EIF_Objects_Current_Level", Handle, topNodesRelAccessor, iRelParent);
			// Maps the last filtered object to its entry on the top-node level, which becomes the
			// lower bound of the area.
			var iObject = iRelFilterLevel.Children (eNFiltered.Last ()).FirstOrDefault ();
			IRelationAccessor iRelAscending = access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Handle, topNodesRelAccessor, iObject, null, false);
			return iRelAscending.TopNodes;
		} else {
			var iNodeList = new List<IObjectBase> (eNFiltered);
			int index = iNodeList.IndexOf (iObjectFollower);
			// The follower is first, so nothing precedes it and the area is bounded only from
			// above, with the flag set to true.
			if (index == 0) {        
				IRelationAccessor topNodesRelAccessor = access.DataAspect.GetRelationAccessor ("torneTec_EIF_TopNodesConstant", Handle, eNUnfiltered);
				IRelationAccessor iRelFilterLevel = access.DataAspect.GetRelationAccessor ("torneTec_EIF_Objects_Current_Level", Handle, topNodesRelAccessor, iRelParent);
				var iObject = iRelFilterLevel.Children (eNFiltered.First ()).FirstOrDefault ();
				IRelationAccessor iRelAscending = access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Handle, topNodesRelAccessor, null, iObject, true);
				return iRelAscending.TopNodes;
			} else {
				IObjectBase iBefore = null;
				IObjectBase iIds1 = null;
				IObjectBase iIds2 = null;
				IObjectBase iNode = null;
				IObjectBase iCommonParent = null;

				IRelationAccessor iRelNode = null;

				// index - 1 is the object directly before the follower in the filtered order.
				iBefore = iNodeList [index - 1];
				iNode = iObjectFollower;
				iCommonParent = iRelParent.Children (iBefore).FirstOrDefault ();
				IObjectBase tmpBefore = iBefore;
				IObjectBase tmpIds = iNode;
				bool climbBefore = true;

				// Climbs the two chains in turns. With predecessor B and follower F, the
				// candidates are B's parent, then F's parent, then B's grandparent, and so on. The
				// first object that iRelParent.Children yields is treated as the parent.
				while (tmpBefore != null && tmpIds != null) {
					if (climbBefore && tmpBefore != null) {
						climbBefore = false;
						tmpBefore = iRelParent.Children (tmpBefore).FirstOrDefault ();
						iCommonParent = tmpBefore;
					} else if (tmpIds != null) {
						climbBefore = true;
						tmpIds = iRelParent.Children (tmpIds).FirstOrDefault ();
						iCommonParent = tmpIds;
					} else {
						iCommonParent = null;
						continue;
					}
					if (iCommonParent != null) {

						iRelNode = access.DataAspect.GetRelationAccessor ("torneTec_EIF_TopNodes", Handle, iCommonParent, iRelChildren);
						IRelationAccessor iRelFilterLevel = access.DataAspect.GetRelationAccessor ("torneTec_EIF_Objects_Current_Level", Handle, iRelNode, iRelParent);
						iIds1 = iRelFilterLevel.Children (iBefore).FirstOrDefault ();
						iIds2 = iRelFilterLevel.Children (iNode).FirstOrDefault ();
					}
					// Stops at the first candidate under whose top nodes both objects resolve to a
					// level entry.
					if (iIds1 != null && iIds2 != null && iCommonParent != null) {
						break;
					}
				}
				// No shared parent was found, so the result is null.
				if (iIds1 == null || iIds2 == null || iCommonParent == null) {
					return null;
				}

				IObjectBase iLevelParent = iCommonParent;
				IObjectBase iLevelIds1 = iIds1;
				IObjectBase iLevelIds2 = iIds2;
				IRelationAccessor iLevelNode = iRelNode;

				// Moves up one level while both ancestors still resolve and still differ. The
				// previous values are kept, so afterwards iIds1, iIds2 and iRelNode describe the
				// highest level at which they differ.
				while (iLevelParent != null && iLevelIds1 != null && iLevelIds2 != null && iLevelIds1 != iLevelIds2) {

					iIds1 = iLevelIds1;
					iIds2 = iLevelIds2;
					iCommonParent = iLevelParent;
					iRelNode = iLevelNode;

					iLevelParent = iRelParent.Children (iCommonParent).FirstOrDefault ();
					iLevelNode = access.DataAspect.GetRelationAccessor ("torneTec_EIF_TopNodes", Handle, iLevelParent, iRelChildren);
					IRelationAccessor iRelFilterLevel = access.DataAspect.GetRelationAccessor ("torneTec_EIF_Objects_Current_Level", Handle, iLevelNode, iRelParent);
					iLevelIds1 = iRelFilterLevel.Children (iLevelIds1).FirstOrDefault ();
					iLevelIds2 = iRelFilterLevel.Children (iLevelIds2).FirstOrDefault ();
				}
				IRelationAccessor iRelDescending = access.DataAspect.GetRelationAccessor("torneTec_EIF_Area", Handle, iRelNode, iIds1, iIds2, true);
				return iRelDescending.TopNodes;
			}
		}
	}

	/// <summary>
	/// Returns a fixed identifier instead of instance state.
	/// </summary>
	public override string ToString () {
		return "torneTec_EIF_Datamanager_Base_ObjectLeveling";
	}
}
}
