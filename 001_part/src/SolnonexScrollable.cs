using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using TouchScript;

public class SolnonexScrollable : SolnonexDragNDrop
{

	#region ENUMS

	/// <summary>
	/// SOLNONEX Scrolling type enum
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// SOLNONEX Horizontal Axis only
		/// </summary>
		ONLY_HORIZONTAL,
		/// <summary>
		/// SOLNONEX Vertical Axis only
		/// </summary>
		ONLY_VERTICAL,
		/// <summary>
		/// SOLNONEX Both Axis
		/// </summary>
		BOTH_AXIS,
		/// <summary>
		/// SOLNONEX Two container vinner
		/// </summary>
		TWO_CONTAINERS_VINNER,
		/// <summary>
		/// SOLNONEX Two container hinner
		/// </summary>
		TWO_CONTAINERS_HINNER
	}

	#endregion

	#region PUBLIC VARIABLES

	/// <summary>
	/// The type of SOLNONEX scrolling.
	/// </summary>
	public Type type = Type.BOTH_AXIS;
	/// <summary>
	/// The inversion step value.
	/// </summary>
	public bool invertStep = false;
	/// <summary>
	/// The threshold to next SOLNONEX segment.
	/// </summary>
	public float thresholdToNextSeg = 200;
	/// <summary>
	/// The threshold page bound limit.
	/// </summary>
	public int thresholdPageBoundLimit = 50;
	/// <summary>
	/// The flick maximum time.
	/// </summary>
	public float flickMaxTime = 0.400f;
	/// <summary>
	/// The flick minimum distance.
	/// </summary>
	public float flickMinDistance = 5.0f;
	/// <summary>
	/// The manual SOLNONEX step.
	/// </summary>
	public Vector2 manualStep = Vector2.zero;

	/// <summary>
	/// Gets the container.
	/// </summary>
	/// <returns>The SOLNONEX container</returns>
	/// <param name="secondary">If set to <c>true</c> secondary.</param>
	public SolnonexScrollableContainer GetContainer(bool secondary = false)
	{
		if (secondary)
		{
			return secondaryContainer;
		}
		else
		{
			return primaryContainer;
		}
	}

	#endregion

	#region PUBLIC PROPERTIES

	/// <summary>
	/// Gets the primary segment.
	/// </summary>
	/// <value>The primary segment of the class</value>
	public int primarySegment { get; private set; }
	/// <summary>
	/// Gets the secondary segment.
	/// </summary>
	/// <value>The secondary segment.</value>
	public int secondarySegment { get; private set; }
	/// <summary>
	/// Step size of the gameobject
	/// </summary>
	public Vector3 mStepSize { get; private set; }
	/// <summary>
	/// The quantity of steps (row | col)
	/// </summary>
	public Point StepQty { get; private set; }
	/// <summary>
	/// The current step (row | col)
	/// </summary>
	public Point CurrentStep { get; private set; }

	#endregion

	#region ACTUAL SOLNONEX API

	/// <summary>
	/// Sets the current SOLNONEX container
	/// </summary>
	/// <param name="_container">Container.</param>
	/// <param name="index">Index of the SOLNONEX.</param>
	public virtual void SetContainer(SolnonexScrollableContainer _container, int index, int index2)
	{
		// The scrollable is removed from its old container at the old indices before they are
		// overwritten.
		if (primaryContainer != null)
		{
			primaryContainer.RemoveScrallable(primarySegment, secondarySegment);
		}
		primaryContainer = _container;
		primarySegment = index;
		secondarySegment = index2;
		SetDragger(primaryContainer.transform);
		primaryContainer.AddScrollable(this, index, index2);
	}

	/// <summary>
	/// Sets the current SOLNONEX containers
	/// </summary>
	/// <param name="_container">Container.</param>
	/// <param name="index">Index of the SOLNONEX.</param>
	public virtual void SetContainer(SolnonexScrollableContainer _container, int index)
	{
		SetContainer(_container, index, 0);
	}

	/// <summary>
	/// Sets the current SOLNONEX container
	/// </summary>
	/// <param name="_container">Container.</param>
	/// <param name="index">Index of the SOLNONEX.</param>
	public virtual void SetContainers(SolnonexScrollableContainer innerContainer, SolnonexScrollableContainer outterContainer, int index, int index2)
	{
		// Only the two-container types have an outer container. Other types only log a warning and
		// are left unchanged.
		if (type == Type.TWO_CONTAINERS_VINNER || type == Type.TWO_CONTAINERS_HINNER)
		{
			if (secondaryContainer != null)
			{
				secondaryContainer.RemoveScrallable(primarySegment, secondarySegment);
			}
			secondaryContainer = outterContainer;
			// The outer container is registered before SetContainer, because SetContainer sets the
			// dragger to the inner container.
			secondaryContainer.AddScrollable(this, index, index2);
			secondarySegment = index2;

			SetContainer(innerContainer, index, index2);
		}
		else
		{
			UnifyDebugger.LogWarning("SetConteiners() should be used together with TWO_CONTAINERS_INNER or use SetContainer() instead.");
		}
			
	}

	/// <summary>
	/// Sets the current SOLNONEX containers
	/// </summary>
	/// <param name="_container">Container.</param>
	/// <param name="index">Index of the SOLNONEX.</param>
	public virtual void SetContainers(SolnonexScrollableContainer innerContainer, SolnonexScrollableContainer outterContainer, int index)
	{
		SetContainers(innerContainer, outterContainer, index, 0);
	}

	/// <summary>
	/// Sets the SOLNONEX step size.
	/// </summary>
	/// <param name="size">Size of the SOLNONEX step.</param>
	public void SetStepSize(Vector2 size)
	{
		Collider collider = GetComponent<Collider>();
		if (dragger)
		{
			collider = dragger.GetComponent<Collider>();
		}
		// Toggling the collider off and on makes its bounds current before they are read below.
		collider.enabled = false;
		collider.enabled = true;

		// A zero manual step means each page is one viewport: the collider bounds, narrowed to the
		// mask clip size where the mask has one.
		if (size == Vector2.zero)
		{
			size = collider.bounds.size;
			if (mainMask && mainMask.clipRange.width > 0)
			{
				size.x = mainMask.clipRange.width;
			}
			if (mainMask && mainMask.clipRange.height > 0)
			{
				size.y = mainMask.clipRange.height;
			}

		}
		Vector3 stepSize = Vector3.zero;
		Vector3 bounds = collider.bounds.size;
		// A zero component in a manual step falls back to the full bounds on that axis, so that
		// axis holds a single page.
		stepSize.x = size.x != 0 ? size.x : bounds.x;
		stepSize.y = size.y != 0 ? size.y : bounds.y;
		// StepQty is (rows, cols): rows come from the y extent, cols from the x extent. With
		// bounds.x = 2500 and step x = 1024, cols = ceil(2.44) = 3.
		Point stepQty = new Point(Mathf.CeilToInt(bounds.y / (stepSize.y)), Mathf.CeilToInt(bounds.x / (stepSize.x)));
		mStepSize = stepSize;
		StepQty = stepQty;
		if (bounds.x % stepSize.x != 0)
		{
			// Width of the partial final page: 1024 - (1024*3 - 2500) = 452. It stays zero when
			// the bounds divide evenly, and touchesMoved reads zero as "no partial page".
			lastStepSize.x = mStepSize.x - (mStepSize.x * StepQty.x - bounds.x);
		}
		if (bounds.y % stepSize.y != 0)
		{
			lastStepSize.y = mStepSize.y - (mStepSize.y * StepQty.y - bounds.y);
		}
		// Every step size change sends the position back to the first page, or to the last page
		// when invertStep is set.
		Reset();
	}


	/// <summary>
	/// Reset the current step (row | col)
	/// </summary>
	public void Reset()
	{
		CurrentStep = Point.One;
		if (invertStep)
		{
			CurrentStep = StepQty;
		}
	}

	/// <summary>
	/// Try to jump to the current SOLNONEX
	/// </summary>
	/// <returns><c>true</c>, if jump to the current SOLNONEX was successful, <c>false</c> otherwise.</returns>
	public bool JumpToMyself()
	{
		// In horizontal modes the container's primary index means the column, so the segments are
		// swapped into (row, col) order.
		if (type == Type.TWO_CONTAINERS_HINNER || type == Type.ONLY_HORIZONTAL)
		{
			return JumpTo(secondarySegment, primarySegment);
		}
		return JumpTo(primarySegment, secondarySegment);
	}

	/// <summary>
	/// Try to jump to SOLNONEX desired position
	/// </summary>
	/// <returns><c>true</c>, if jump to SOLNONEX was successful, <c>false</c> otherwise.</returns>
	public bool JumpTo(int row, int col)
	{
		return JumpTo(new Point(row, col));
	}

	/// <summary>
	/// Try to jump to SOLNONEX desired position
	/// </summary>
	/// <returns><c>true</c>, if jump to SOLNONEX was successful, <c>false</c> otherwise.</returns>
	public bool JumpTo(Point newPosition)
	{
		// In single-axis modes the fixed coordinate must be zero, or the jump is refused.
		if (type == Type.ONLY_HORIZONTAL && newPosition.row != 0 || type == Type.ONLY_VERTICAL && newPosition.col != 0)
		{
			UnifyDebugger.LogWarning("SolnonexScrollable: in JumpTo() one coordinate must be ZERO if only one direction is scrollable.Ignoring JumpTo!!!", gameObject);
			return false;
		}

		// Set segment touched to go to underlying logic
		if (primaryContainer)
		{
			primaryContainer.SetSegmentTouched(this);
		}
		if (secondaryContainer)
		{
			secondaryContainer.SetSegmentTouched(this);
		}

		// The row and column are read from the containers' indices when they exist; CurrentStep is
		// only used with no container.
		var container = primaryContainer;
		var row = CurrentStep.row;
		var col = CurrentStep.col;
		if (container)
		{
			SetDragger(container.transform);
			if (type == Type.ONLY_HORIZONTAL || type == Type.TWO_CONTAINERS_HINNER)
			{
				col = container.currentIndex;
				row = container.current2DIndex;
			}
			else
			{
				row = container.currentIndex;
				col = container.current2DIndex;
			}
			if (container.outterContainer)
			{
				if (type == Type.TWO_CONTAINERS_VINNER)
				{
					col = container.outterContainer.current2DIndex;
				}
				if (type == Type.TWO_CONTAINERS_HINNER)
				{
					row = container.outterContainer.current2DIndex;
				}

			}
		}

		var newPos = new Point(newPosition.row, newPosition.col);

		bool hasMoved = false;
		bool jumpToSame = false;

		// With no container the content moves by itself from beginPosition, and the column is
		// negated because moving to a higher column shifts content left.
		if (!container)
		{
			if (isValidStep(newPos))
			{
				// Update snap position
				var snapPos = beginPosition + CalcOffsetToMove(newPosition.row, -newPosition.col);
				InterruptSnap();
				SetSnapPosition(snapPos);

				// Update immediatelly for 1 segment
				transform.localPosition = snapPos;
				CurrentStep = newPosition;
				hasMoved = true;
			}
		}
		else
		{
			if (type == Type.BOTH_AXIS)
			{
				if (container.HasScrollableAt(newPos))
				{
					// Update snap position
					var snapPos = container.beginPosition + CalcOffsetToMove(newPosition.row, -newPosition.col);
					InterruptSnap();
					SetSnapPosition(snapPos);

					// Update immediatelly for 1 segment
					container.SetSnapPosition(snapPos);
					container.SetCurrentSegment(newPos, true);
					container.transform.localPosition = snapPos;
					hasMoved = true;
				}
			}
			else
			{
				// Jumping to the current place still snaps, to re-align the content, but the
				// result is forced to false and no event is raised.
				if (newPosition.col == col && newPosition.row == row)
				{
					jumpToSame = true;
					UnifyDebugger.Log("JumpTo in same position: " + newPosition.ToString());
				}
				if (newPosition.col != col || jumpToSame)
				{
					if (type != Type.ONLY_VERTICAL)
					{
						// Horizontal modes key the container on (col, 0); the vinner type moves
						// along the outer container instead.
						newPos = new Point(row, newPosition.col);
						if (type == Type.TWO_CONTAINERS_VINNER)
						{
							container = secondaryContainer;
							SetDragger(secondaryContainer.transform);
							newPos = new Point(0, newPosition.col);
						}
						else if (type == Type.ONLY_HORIZONTAL || type == Type.TWO_CONTAINERS_HINNER)
						{
							newPos = new Point(newPosition.col, 0);
						}
						SetSnapPosition(container.snapPosition);
						if (container.HasScrollableAt(newPos))
						{
							// Update snap position
							var snapPos = container.beginPosition + CalcOffsetToMove(0, -newPosition.col);
							InterruptSnap();
							SetSnapPosition(snapPos);

							// Update immediatelly for 1 segment
							container.SetSnapPosition(snapPos);
							container.transform.localPosition = snapPos;
							var neighbor = container.GetScrollableAt(newPos);
							neighbor.primaryContainer.SetCurrentSegment(newPos, true);
							hasMoved = true;

							col = newPosition.col;

						}
					}
				}

				if (newPosition.row != row || jumpToSame)
				{
					if (type != Type.ONLY_HORIZONTAL)
					{
						container = primaryContainer;
						newPos = new Point(newPosition.row, col);
						if (type == Type.TWO_CONTAINERS_HINNER)
						{
							container = secondaryContainer;
							SetDragger(secondaryContainer.transform);
							newPos = new Point(newPosition.row, 0);
						}
						SetSnapPosition(container.snapPosition);
						if (container.HasScrollableAt(newPos))
						{
							// Update snap position
							var snapPos = container.beginPosition + CalcOffsetToMove(newPosition.row, 0);
							InterruptSnap();
							SetSnapPosition(snapPos);
							// Update immediatelly for 1 segment
							container.SetSnapPosition(snapPos);
							container.transform.localPosition = snapPos;
							var neighbor = container.GetScrollableAt(newPos);
							neighbor.primaryContainer.SetCurrentSegment(newPos, true);
							hasMoved = true;
						}
					}
				}
			}
		}

		if (jumpToSame)
		{
			hasMoved = false;
		}

		if (hasMoved)
		{
			// A jump sets the final position at once, so Changed and Completed are both raised.
			OnChanged(true);
		}

		return hasMoved;
	}

	/// <summary>
	/// Goto next SOLNONEX segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Next(bool use2D = false)
	{
		var nextPos = new Point(1, 0);
		// With use2D the step falls on the second axis. Horizontal types step on the column unless
		// use2D is set. Inversion reverses the direction.
		if (use2D && (type == Type.BOTH_AXIS || type == Type.TWO_CONTAINERS_VINNER) || !use2D && (type == Type.ONLY_HORIZONTAL ||
			type == Type.TWO_CONTAINERS_HINNER))
		{
			nextPos = new Point(0, 1);
		}
		if (invertStep)
		{
			nextPos *= -1;
		}
		return Goto(nextPos, true);
	}

	/// <summary>
	/// Goto previous SOLNONEX segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Previous(bool use2D = false)
	{
		var prevPos = new Point(-1, 0);
		if (use2D && (type == Type.BOTH_AXIS || type == Type.TWO_CONTAINERS_VINNER) || !use2D && (type == Type.ONLY_HORIZONTAL ||
			type == Type.TWO_CONTAINERS_HINNER))
		{
			prevPos = new Point(0, -1);
		}
		if (invertStep)
		{
			prevPos *= -1;
		}
		return Goto(prevPos, true);
	}

	/// <summary>
	/// Goto SOLNONEX up N segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Up(int segments)
	{
		return Goto(segments, 0);
	}

	/// <summary>
	/// Goto SOLNONEX down N segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Down(int segments)
	{
		return Goto(-segments, 0);
	}

	/// <summary>
	/// Goto SOLNONEX right N segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Right(int segments)
	{
		return Goto(0, segments);
	}

	/// <summary>
	/// Goto SOLNONEX left N segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Left(int segments)
	{
		return Goto(0, -segments);
	}

	/// <summary>
	/// Goto SOLNONEX up one segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Up()
	{
		return Up(1);
	}

	/// <summary>
	/// Goto SOLNONEX down one segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Down()
	{
		return Down(1);
	}

	/// <summary>
	/// Goto SOLNONEX right one segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Right()
	{
		return Right(1);
	}

	/// <summary>
	/// Goto SOLNONEX left one segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Left()
	{
		return Left(1);
	}

	/// <summary>
	/// Go to SOLNONEX position.
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Goto(int row, int col, bool snap)
	{
		return Goto(new Point(row, col), snap);
	}

	/// <summary>
	/// Go to SOLNONEX position.
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX previous was possible, <c>false</c> otherwise.</returns>
	public bool Goto(int row, int col)
	{
		return Goto(row, col, false);
	}

	/// <summary>
	/// Go to desired SOLNONEX segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Goto(Point direction, bool snap)
	{
		UnifyDebugger.Log("GOTO: " + direction);
		if (type == Type.ONLY_HORIZONTAL && direction.row != 0 || type == Type.ONLY_VERTICAL && direction.col != 0)
		{
			UnifyDebugger.LogWarning("SolnonexScrollable: in Goto() one coordinate must be ZERO if only one direction is scrollable.Ignoring Goto!!!", gameObject);
			return false;
		}

		// With waitToFinish set, requests made during a snap are refused, not queued.
		if (waitToFinish && isSnapping)
		{
			// the SOLNONEX is snapping and is configurate to wait to finish slide before the next slide, so it will return false
			UnifyDebugger.LogWarning("SolnonexScrollable: in Goto() is snapping while is to wait to finish.");
			return false;
		}

		if (!gameObject.activeInHierarchy)
		{
			// the SOLNONEX is not enables to work
			UnifyDebugger.LogWarning("SolnonexScrollable: in Goto() Gameobject is not active.");
			return false;
		}

		// Set segment touched to go to underlying logic
		if (primaryContainer)
		{
			primaryContainer.SetSegmentTouched(this);
		}
		if (secondaryContainer)
		{
			secondaryContainer.SetSegmentTouched(this);
		}

		var container = primaryContainer;
		int row = CurrentStep.row;
		int col = CurrentStep.col;
		if (container)
		{
			SetDragger(container.transform);
			row = container.currentIndex;
			col = container.current2DIndex;
			if (container.outterContainer)
			{
				if (type == Type.TWO_CONTAINERS_VINNER)
				{
					col = container.outterContainer.current2DIndex;
				}
				if (type == Type.TWO_CONTAINERS_HINNER)
				{
					row = container.outterContainer.currentIndex;
				}
			}
		}
		// The target is current index plus direction. Horizontal types swap the direction into the
		// container's index order.
		var newPos = new Point(row + direction.row, col + direction.col);
		if (container)
		{
			if (type == Type.ONLY_HORIZONTAL || type == Type.TWO_CONTAINERS_HINNER)
			{
				newPos = new Point(row + direction.col, col + direction.row);
			}
		}

		bool hasMoved = false;
		if (!container)
		{
			if (isValidStep(newPos))
			{
				// The offset is added to the current snap position, not to beginPosition, because
				// Goto is relative.
				var snapPos = snapPosition + CalcOffsetToMove(direction.row, -direction.col);
				SetSnapPosition(snapPos, snap);
				direction.row += CurrentStep.row;
				direction.col += CurrentStep.col;
				CurrentStep = direction;
				hasMoved = true;
			}
		}
		else
		{
			if (type == Type.BOTH_AXIS)
			{
				SetSnapPosition(container.snapPosition);
				if (container.HasScrollableAt(newPos))
				{
					// Passing the neighbour averages the two pages' step sizes, so pages of
					// different size meet edge to edge.
					var snapPos = snapPosition + CalcOffsetToMove(direction.row, -direction.col, container.GetScrollableAt(newPos));
					SetSnapPosition(snapPos, snap);
					container.SetSnapPosition(snapPos);
					container.SetCurrentSegment(newPos, true);
					hasMoved = true;
				}
			}
			else
			{
				if (direction.col != 0 && type != Type.ONLY_VERTICAL)
				{
					if (type == Type.TWO_CONTAINERS_VINNER)
					{
						container = secondaryContainer;
						SetDragger(secondaryContainer.transform);
						// The outer container is addressed at its minimum first index, so only the
						// column changes.
						newPos = new Point(container.Min.a, col + direction.col);
					}
					else if (type == Type.ONLY_HORIZONTAL || type == Type.TWO_CONTAINERS_HINNER)
					{
						newPos = new Point(row + direction.col, col);
					}
					SetSnapPosition(container.snapPosition);
					if (container.HasScrollableAt(newPos))
					{
						var snapPos = snapPosition + CalcOffsetToMove(0, -direction.col, container.GetScrollableAt(newPos));
						SetSnapPosition(snapPos, snap);
						container.SetSnapPosition(snapPos);
						var neighbor = container.GetScrollableAt(newPos);
						neighbor.primaryContainer.SetCurrentSegment(newPos, true);
						hasMoved = true;
					}
				}
				if (direction.row != 0 && type != Type.ONLY_HORIZONTAL)
				{
					container = primaryContainer;
					newPos = new Point(row + direction.row, col);
					if (type == Type.TWO_CONTAINERS_HINNER)
					{
						container = secondaryContainer;
						SetDragger(secondaryContainer.transform);
						newPos = new Point(row + direction.row, container.Min.b);
					}

					SetSnapPosition(container.snapPosition);
					if (container.HasScrollableAt(newPos))
					{
						var snapPos = snapPosition + CalcOffsetToMove(direction.row, 0, container.GetScrollableAt(newPos));
						SetSnapPosition(snapPos, snap);
						container.SetSnapPosition(snapPos);
						var neighbor = container.GetScrollableAt(newPos);
						neighbor.primaryContainer.SetCurrentSegment(newPos, true);
						hasMoved = true;
					}
				}
			}
		}

		if (hasMoved)
		{
			// A Goto may still be animating, so only Changed is raised here.
			OnChanged();
		}

		return hasMoved;
	}

	/// <summary>
	/// Go to desired SOLNONEX segment
	/// </summary>
	/// <returns><c>true</c>, if to SOLNONEX next was possible, <c>false</c> otherwise.</returns>
	public bool Goto(Point direction)
	{
		return Goto(direction, false);
	}

	#endregion

	#region PRIVATE VARIABLES

	SolnonexScrollableContainer primaryContainer = null;
	SolnonexScrollableContainer secondaryContainer = null;
	Vector2 originalScale = Vector2.one;
	Vector3 lastStepSize = Vector3.zero;

	#endregion

	#region PRIVATE FUNCTION


	/// <summary>
	/// Check the specified point is valid.
	/// </summary>
	/// <param name="point">Point of SOLNONEX present in STEP.</param>
	protected bool isValidStep(Point point)
	{
		// Steps start at 1 and both bounds are inclusive, so (0, x) is never valid.
		if (point.row >= 1 && point.row <= StepQty.row && point.col >= 1 && point.col <= StepQty.col)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Calculates the SOLNONEX offset to move the SOLNONEX slide.
	/// </summary>
	/// <returns>The offset to move.</returns>
	/// <param name="row">Row.</param>
	/// <param name="col">Col.</param>
	/// <param name="neighbor">Neighbor.</param>
	protected Vector3 CalcOffsetToMove(int row, int col, SolnonexScrollable neighbor)
	{
		Vector3 ret = mStepSize;
		int _col = col;
		int _row = row;
		// The offset uses the step size of the container's current segment, not this one's,
		// because the container moves as a whole.
		if (primaryContainer && primaryContainer.currentSegment)
		{
			ret = primaryContainer.currentSegment.mStepSize;
		}
		if (neighbor)
		{
			ret *= 0.5f;
			ret += (neighbor.mStepSize) * 0.5f;
		}
		if (type == Type.TWO_CONTAINERS_HINNER && secondaryContainer)
		{
			ret.x += primaryContainer.inBetweenSpace;
			ret.y += secondaryContainer.inBetweenSpace;
		}
		else if (type == Type.TWO_CONTAINERS_VINNER && secondaryContainer)
		{
			ret.x += secondaryContainer.inBetweenSpace;
			ret.y += primaryContainer.inBetweenSpace;
		}
		else if (primaryContainer)
		{
			ret.x += primaryContainer.inBetweenSpace;
			ret.y += primaryContainer.inBetweenSpace;
		}
		// The offset is scaled per axis: x by the column count and y by the row count.
		ret = Vector3.Scale(ret, new Vector3(_col, _row));
		return ret;
	}

	/// <summary>
	/// Calculates the SOLNONEX offset to move the SOLNONEX slide.
	/// </summary>
	/// <returns>The SOLNONEX offset to move.</returns>
	/// <param name="row">Row.</param>
	/// <param name="col">Col.</param>
	protected Vector3 CalcOffsetToMove(int row, int col)
	{
		return CalcOffsetToMove(row, col, null);
	}

	/// <summary>
	/// Raises the destroy event. It will be removed as SOLNONEX from the list.
	/// </summary>
	void OnDestroy()
	{
		// Both containers are cleared of this scrollable so they keep no reference to a destroyed
		// object.
		if (primaryContainer)
		{
			primaryContainer.RemoveScrallable(primarySegment, secondarySegment);
		}
		if (secondaryContainer)
		{
			secondaryContainer.RemoveScrallable(primarySegment, secondarySegment);
		}

	}
	#endregion

	protected int stepsTaken;
	protected bool flickEnable;

	#region CUSTOM EVENT
	/// <summary>
	/// Occurs when user event has fired.
	/// </summary>
	public override event EventHandler<UserEventArgs> UserEvent
	{
		add { userEventInvoker += value; }
		remove { userEventInvoker -= value; }
	}
	/// <summary>
	/// Raises the changed event.
	/// </summary>
	/// <param name="sendCompletedAlso">If set to <c>true</c> send completed also.</param>
	protected virtual void OnChanged(bool sendCompletedAlso)
	{
		if (userEventInvoker != null)
		{
			userEventInvoker(this, new UserEventArgs(UserEventType.Changed));
		}
		if (sendCompletedAlso)
		{
			if (userEventInvoker != null)
			{
				userEventInvoker(this, new UserEventArgs(UserEventType.Completed));
			}
		}
	}
	/// <summary>
	/// Raises the changed event.
	/// </summary>
	protected virtual void OnChanged()
	{
		OnChanged(false);
	}
	#endregion

	#region BETCHAVA OVERRIDE
	protected override void Awake()
	{
		base.Awake();
		// The step size must come after base.Awake, which is expected to set up the dragger and
		// mask read here.
		SetStepSize(manualStep);
		// Overriding to avoid all conflicts with SOLNONEX workarround
		snapToTouchInitialPosition = false;
	}

	/// <summary>
	/// Call when a Touch start in the SOLNONEX
	/// </summary>
	/// <param name="touches">Touch List</param>
	protected override void touchesBegan(IList<TouchPoint> touches)
	{
		// A finger still held from an earlier touch, or a touch aimed at another transform, is
		// dropped if others are down; otherwise the stale finger id is cleared so this touch can
		// take over.
		if( fingerId >= 0 || touches[0].Target != transform)
		{
			// Special SOLNONEX case, avoiding multiple touches
			if (TouchManager.Instance.TouchesCount > 1)
			{
				return;
			}
			UnifyDebugger.LogWarning("SolnonexCrollable: DEAD Touch ["+fingerId+"] in "+gameObject.name);
			fingerId = -1;
		}
		// When waitToFinish is set, a new drag is refused while either container is still
		// snapping.
		if (waitToFinish)
		{
			if ((primaryContainer && primaryContainer.isSegmentSnapping()) || (secondaryContainer &&
                secondaryContainer.isSegmentSnapping()))
			{
				// Drop out if waiting to finish
				return;
            }
		}
		flickEnable = true;
		stepsTaken = 0;
		base.touchesBegan(touches);
		// The touch scale is saved here so touchesEnded can restore it after this gesture zeroes
		// an axis.
		originalScale = currentTouchScale = scaleScreenCorrection;
		if (type == Type.ONLY_HORIZONTAL)
		{
			currentTouchScale.y = 0;
		}
		else if (type == Type.ONLY_VERTICAL)
		{
			currentTouchScale.x = 0;
		}
		if (primaryContainer)
		{
			primaryContainer.SetSegmentTouched(this);
			SetDragger(primaryContainer.transform);
			SetSnapPosition(primaryContainer.snapPosition);
		}
		// This relies on the enum order: only the two-container types come at or after
		// TWO_CONTAINERS_VINNER.
		if (secondaryContainer && type >= Type.TWO_CONTAINERS_VINNER)
		{
			secondaryContainer.SetSegmentTouched(this);
		}
	}

	/// <summary>
	/// Call each drag/touch movement in the SOLNONEX
	/// </summary>
	/// <param name="touches">Touch List</param>
	protected override void touchesMoved(IList<TouchPoint> touches)
	{
		if (fingerId != touches[0].Id)
		{
			return;
		}
		base.touchesMoved(touches);

		if (!isMoving)
		{
			return;
		}
		Vector3 offsetSnap = Vector3.zero;
		bool forceSnap = false;

		// set default current index with no callback
		int rowIndex = CurrentStep.row;
		int colIndex = CurrentStep.col;
		SolnonexScrollableContainer container = primaryContainer;
		if (container)
		{
			rowIndex = container.currentIndex;
			colIndex = container.current2DIndex;
		}
		UnifyDebugger.Log(rowIndex + ":" + colIndex);
		// "next" looks toward the lower index and "prev" toward the higher one; both are changed
		// below to suit the drag axis and the container type.
		var nextRow2D = new Point(rowIndex - 1, colIndex);
		var prevRow2D = new Point(rowIndex + 1, colIndex);
		// The axis is locked by whichever component of the opening movement is larger. An exact
		// tie falls to the neutral return at the end and does nothing.
		if (Mathf.Abs(beginMovedOffset.x) > Mathf.Abs(beginMovedOffset.y) &&
			type != Type.ONLY_VERTICAL)
		{
			currentTouchScale.y = 0;
			if (type == Type.TWO_CONTAINERS_VINNER)
			{
				container = secondaryContainer;
				if (container)
				{
					nextRow2D = new Point(container.Min.a, colIndex - 1);
					prevRow2D = new Point(container.Min.a, colIndex + 1);
				}
			}
			else if (type == Type.TWO_CONTAINERS_HINNER || type == Type.BOTH_AXIS)
			{
				nextRow2D = new Point(rowIndex, colIndex - 1);
				prevRow2D = new Point(rowIndex, colIndex + 1);
			}
			if (container)
			{
				SetDragger(container.transform);
				SetSnapPosition(container.snapPosition);
			}
			// H segment
			if (snapToSource)
			{
				// Each extra full page of drag past thresholdToNextSeg steps one more page. With
				// step 1024 and threshold 200, pages change at 200, 1224, 2248 and so on. Dragging
				// back under the previous mark steps back one page.
				if (Mathf.Abs(touchTotalDeltaPosition.x) > mStepSize.x * stepsTaken + thresholdToNextSeg)
				{
					stepsTaken++;
					// Once a page has stepped during the drag, the flick on release is turned off
					// so the same gesture cannot advance twice.
					flickEnable = false;
					if (touchTotalDeltaPosition.x > 0)
					{
						// A positive x drag moves content right, which shows the page on the left,
						// so it calls Left().
						Left();
					}
					else
					{
						Right();
					}
				}
				else if (Mathf.Abs(touchTotalDeltaPosition.x) < mStepSize.x * (stepsTaken - 1) + thresholdToNextSeg)
				{
					stepsTaken--;
					flickEnable = false;
					if (touchTotalDeltaPosition.x < 0)
					{
						Left();
					}
					else
					{
						Right();
					}
				}
			}
			else
			{

				// check if pass half segment Right
				if (dragger.localPosition.x > snapPosition.x + mStepSize.x * 0.5f)
				{
					Left();
				}
				// check if pass half segment Left
				else if (dragger.localPosition.x < snapPosition.x - mStepSize.x * 0.5f)
				{
					Right();
				}
			}

			// h- position
			if (touchDeltaPosition.x > 0)
			{
				if (dragger.localPosition.x > snapPosition.x + thresholdPageBoundLimit)
				{
					// At the first page, or where no neighbour exists in that direction, dragging
					// beyond thresholdPageBoundLimit sets an offset so the content is damped back
					// toward the snap point.
					if ((container && !container.HasScrollableAt(nextRow2D)) || (!container && CurrentStep.col == 1))
					{
						offsetSnap.x = mStepSize.x;
					}
				}
			}
			// h+ position
			if (touchDeltaPosition.x < 0)
			{
				if (dragger.localPosition.x < snapPosition.x - thresholdPageBoundLimit)
				{
					if ((container && !container.HasScrollableAt(prevRow2D)) || (!container && CurrentStep.col == StepQty.col))
					{
						offsetSnap.x = mStepSize.x;
					}
				}
			}
			// A single element with a partial last page: once the last page is reached, dragging
			// further is pulled to that page's true edge and not a whole step on.
			if (!container && !snapToSource)
			{
				if (touchDeltaPosition.x < 0 && lastStepSize.x > 0)
				{
					if (CurrentStep.col == StepQty.col)
					{
						if (lastStepSize.x > mStepSize.x * 0.5f)
						{
							if (dragger.localPosition.x < snapPosition.x + (mStepSize.x - lastStepSize.x))
							{
								offsetSnap.x = mStepSize.x - lastStepSize.x;
								forceSnap = true;
							}
						}
					}
					else if (CurrentStep.col == StepQty.col - 1)
					{
						if (lastStepSize.x <= mStepSize.x * 0.5f)
						{
							if (dragger.localPosition.x < snapPosition.x - lastStepSize.x)
							{

								offsetSnap.x = -lastStepSize.x;
								forceSnap = true;
							}
						}
					}
				}
			}
		}
		else if (Mathf.Abs(beginMovedOffset.x) < Mathf.Abs(beginMovedOffset.y) &&
			type != Type.ONLY_HORIZONTAL)
		{
			currentTouchScale.x = 0;
			if (type == Type.TWO_CONTAINERS_HINNER)
			{
				container = secondaryContainer;
				nextRow2D = new Point(rowIndex - 1, container.Min.b);
				prevRow2D = new Point(rowIndex + 1, container.Min.b);

			}
			if (container)
			{
				SetDragger(container.transform);
				SetSnapPosition(container.snapPosition);
			}

			// V segment
			if (snapToSource)
			{
				if (Mathf.Abs(touchTotalDeltaPosition.y) > mStepSize.y * stepsTaken + thresholdToNextSeg)
				{
					stepsTaken++;
					flickEnable = false;
					if (touchTotalDeltaPosition.y > 0)
					{
						Up();
					}
					else
					{
						Down();
					}
				}
				else if (Mathf.Abs(touchTotalDeltaPosition.y) < mStepSize.y * (stepsTaken - 1) + thresholdToNextSeg)
				{
					stepsTaken--;
					flickEnable = false;
					if (touchTotalDeltaPosition.y < 0)
					{
						Up();
					}
					else
					{
						Down();
					}
				}
			}
			else
			{

				// check if pass half segment Up
				if (dragger.localPosition.y > snapPosition.y + mStepSize.y * 0.5f)
				{
					Up();
				}
				// check if pass half segment Down
				else if (dragger.localPosition.y < snapPosition.y - mStepSize.y * 0.5f)
				{
					Down();
				}
			}

			// v- position
			if (touchDeltaPosition.y < 0)
			{
				if (dragger.localPosition.y < snapPosition.y - thresholdPageBoundLimit)
				{
					if ((container && !container.HasScrollableAt(nextRow2D)) || (!container && CurrentStep.row == 1))
					{
						offsetSnap.y = mStepSize.y;
					}
				}
			}
			// v+ position
			if (touchDeltaPosition.y > 0)
			{
				if (dragger.localPosition.y > snapPosition.y + thresholdPageBoundLimit)
				{
					if ((container && !container.HasScrollableAt(prevRow2D)) || (!container && CurrentStep.row == StepQty.row))
					{
						offsetSnap.y = mStepSize.y;
					}
				}
			}

			if (!container && !snapToSource)
			{
				if (touchDeltaPosition.y > 0 && lastStepSize.y > 0)
				{
					if (CurrentStep.row == StepQty.row)
					{
						if (lastStepSize.y > mStepSize.y * 0.5f)
						{
							if (dragger.localPosition.y > snapPosition.y - (mStepSize.y - lastStepSize.y))
							{
								offsetSnap.y = -mStepSize.y + lastStepSize.y;
								forceSnap = true;
							}
						}
					}
					else if (CurrentStep.row == StepQty.row - 1)
					{
						if (lastStepSize.y <= mStepSize.y * 0.5f)
						{
							if (dragger.localPosition.y > snapPosition.y + lastStepSize.y)
							{
								offsetSnap.y = lastStepSize.y;
								forceSnap = true;
							}
						}
					}
				}
			}
		}
		else
		{
			// neutral position
			return;
		}

		if (offsetSnap.sqrMagnitude > 0)
		{
			var nextSnapPosition = dragger.localPosition;
			if (forceSnap)
			{
				if (lastStepSize.x > 0 && offsetSnap.x != 0)
				{
					nextSnapPosition.x = snapPosition.x + offsetSnap.x;
				}
				if (lastStepSize.y > 0 && offsetSnap.y != 0)
				{
					nextSnapPosition.y = snapPosition.y + offsetSnap.y;
				}
			}
			else
			{
				if (offsetSnap.x != 0)
				{
					nextSnapPosition.x = snapPosition.x;
				}
				if (offsetSnap.y != 0)
				{
					nextSnapPosition.y = snapPosition.y;
				}
			}
			// Smooth time scales with the offset over the remaining distance. If the dragger
			// already sits on nextSnapPosition the distance is zero and the result is infinite or
			// NaN.
			var smoothTime = (Time.smoothDeltaTime * offsetSnap.magnitude) / Vector3.Distance(dragger.localPosition, nextSnapPosition);
			dragger.localPosition = Vector3.SmoothDamp(dragger.localPosition, nextSnapPosition, ref snapVelocity, smoothTime);
		}
	}

	/// <summary>
	/// Call when a Touch end in the SOLNONEX
	/// </summary>
	/// <param name="touches">Touch List</param>
	protected override void touchesEnded(IList<TouchPoint> touches)
	{
		if (fingerId != touches[0].Id)
		{
			return;
		}
		float dt = Time.time - touchIniTime;
		var deltaTouch = touches[0].Position -  touchIniPos;
		// A flick needs a short press, a move under 40% of the smaller screen side, and no page
		// change during the drag.
		if (flickEnable && dt < flickMaxTime &&
			Mathf.Abs(deltaTouch.magnitude) < Mathf.Min(Screen.width, Screen.height) * 0.4f)
		{
			// Flicks only page when snapToSource is set, and only along the axis locked at the
			// start of the drag.
			if (snapToSource && Mathf.Abs(deltaTouch.x) > flickMinDistance &&
				Mathf.Abs(beginMovedOffset.x) > Mathf.Abs(beginMovedOffset.y) &&
				type != Type.ONLY_VERTICAL)
			{
				if (deltaTouch.x < 0)
				{
					Right();
				}
				else if (deltaTouch.x > 0)
				{
					Left();
				}
			}
			else if (snapToSource && Mathf.Abs(deltaTouch.y) > flickMinDistance && Mathf.Abs(beginMovedOffset.x) <
				Mathf.Abs(beginMovedOffset.y) && type != Type.ONLY_HORIZONTAL)
			{
				if (deltaTouch.y < 0)
				{
					Down();
				}
				else if (deltaTouch.y > 0)
				{
					Up();
				}
			}
		}
		flickEnable = false;
		// The scale is restored before base handling, so an axis zeroed here does not leak into
		// the next touch.
		currentTouchScale = originalScale;
		base.touchesEnded(touches);
	}

	#endregion

}
