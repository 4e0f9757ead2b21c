/*
 * Scrollable that, when its container finds children on its own, registers at its own row and col
 * instead of the sequential index it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolnonexScrollableManual2D : SolnonexScrollable {

	public int row;
	public int col;

	public override void SetContainer(SolnonexScrollableContainer _container, int index, int index2){
		
		if (_container.autoFindOnChildrens) {
			// Horizontal and TWO_CONTAINERS_HINNER types use col as the primary index, e.g. row 1
			// col 3 registers as (3, 1); other types use (row, col).
			if (type == Type.ONLY_HORIZONTAL || type == Type.TWO_CONTAINERS_HINNER) {
				base.SetContainer (_container, col, row);
			} else {
				base.SetContainer (_container, row, col);
			}
			return;
		}


		base.SetContainer (_container, index, index2);
	}


	public override void SetContainers(SolnonexScrollableContainer innerContainer, SolnonexScrollableContainer outterContainer, int index, int index2){
		
		// The inner container's flag decides here, with the same row and col order as above.
		if (innerContainer.autoFindOnChildrens) {
			if (type == Type.ONLY_HORIZONTAL || type == Type.TWO_CONTAINERS_HINNER) {
				base.SetContainers (innerContainer, outterContainer, col, row);
			} else {
				base.SetContainers (innerContainer, outterContainer, row, col);
			}
			return;
		}


		base.SetContainers (innerContainer, outterContainer, index, index2);
	}
}
