/*
 * Chooses the narration category for a module. Practice mode gives PRACTICE; otherwise the path's
 * level decides, with LEVEL1 for level 0 and LEVEL2_FIRST or LEVEL2_SECOND for level 1, depending
 * on earlier level-two visits. Any other case stays GENERIC.
 */
using UnityEngine;

public class NarrationTypes : MonoBehaviour {

	public static NarrationType GetNarrationTypeForModule(Module m, int path_id) {

		NarrationType type = NarrationType.GENERIC;
		DataManager dm = DataManager.Instance;

		if(dm.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE) {

			type = NarrationType.PRACTICE;

		} else {
			
			int level = dm.CurrentUserData.pathLevels.GetLevelForPath(path_id);
			
			switch(level) {
				
				case (0): {
					
					type = NarrationType.LEVEL1;
					
					break;
					
				}
				case (1): {
					
					int count = dm.CurrentUserData.visitedModules.CountLevel2Visits(m);
					
					if(count == 0) {
						
						type = NarrationType.LEVEL2_FIRST;
						
					} else if(count == 1) {
						
						type = NarrationType.LEVEL2_SECOND;
						
					}
					
					break;
					
				}
				
			}

		}
		
		return type;
		
	}

}
