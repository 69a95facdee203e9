/*
 * One placement cell that tracks up to two occupying equipment sprites, an edge flag and an error
 * flag, and colors itself to match.
 */
using UnityEngine;


public class Grid : Droppable
{
	public int row;
	public int col;
	public bool bEdge;
	public bool bError;
	public EquipmentSprite occupiedEQ;
	public EquipmentSprite occupiedEQ2;
	public Color warningColor = Color.yellow;
	public Color errorColor = Color.red;

	public override string ToString ()
	{
		return "[Grid: (" + row + "," + col + ")]";
	}
	
	public void reset()
	{
		bEdge = false;
		occupiedEQ = null;
		occupiedEQ2 = null;
		initColor();
	}

	public void setAsOccupied(EquipmentSprite eq)
	{
		occupiedEQ = eq;
		bEdge = false;
		initColor();
	}
	
	/// <summary>
	/// On an edge cell, occupiedEQ2 survives the clear; bEdge is reset afterwards.
	/// </summary>
	public void setAsNotOccupied()
	{
		occupiedEQ = null;
		if (!bEdge)
		{
			occupiedEQ2 = null;
		}
		bEdge = false;
		initColor();
	}
	
	/// <summary>
	/// When exclusiveEQ is given, a cell held only by that equipment counts as free.
	/// </summary>
	public bool isOccupied(EquipmentSprite exclusiveEQ = null)
	{
		if (exclusiveEQ == null)
		{
			return (occupiedEQ != null || occupiedEQ2 != null);
		}
		return ((occupiedEQ != null && occupiedEQ != exclusiveEQ) || (occupiedEQ2 != null && occupiedEQ2 != exclusiveEQ));
	}
	
	/// <summary>
	/// Error takes priority over everything. Two occupants give the warning color on an edge and
	/// orange otherwise; one occupant gives warning on an edge and the changed color otherwise; no
	/// occupant restores the color.
	/// </summary>
	public void initColor()
	{
		if (bError)
		{
			changeColorAsError();
		}
		else if (occupiedEQ != null && occupiedEQ2 != null)
		{
			if (bEdge)
			{
				changeColorAsWarning();
			}
			else
			{
				Utils.setColor(gameObject, MyColor.orange);
			}
		}
		else if (occupiedEQ != null || occupiedEQ2 != null)
		{
			if (bEdge)
			{
				changeColorAsWarning();
			}
			else
			{
				changeColor();
			}
		}
		else
		{
			restoreColor();
		}
	}
	
	private void changeColorAsWarning()
	{
		Utils.setColor(gameObject, warningColor);
	}
	
	private void changeColorAsError()
	{
		Utils.setColor(gameObject, errorColor);
	}
}
