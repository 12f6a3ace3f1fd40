/*
 * Draws an overhead map of a grid maze from wall and exit flags kept in Memory. The first Draw
 * call builds the grid through Setup. Each Draw then activates every cell, shows the location
 * marker only on the current cell with the facing animation, and pushes the menu. BACK,
 * BACK_NO_KB, or TAP without SELECT clears the dialog text, hides the cells and pops the menu at
 * the end of the frame.
 */
using UnityEngine;
using System.Collections;
using Beta;

public class MapMazeWidget : Menu
{
	MazeMapCell[,] cells;
	int width;
	int height;
	GameObject mazeCell;
	/// <summary>
	/// Setup runs only once, so later Draw calls keep the first call's maze name, size and cell
	/// size.
	/// </summary>
	bool setup = false;

    //Facing direction / maze property / maze width (cells) / maze height (cells), cell size
	public void Draw(int currX, int currY, MazeGenerator.MazeDirections dir, string mazeName = "tunnel", int _width = 5, int _height = 5, int cellSize = 13){
		if(!setup){
			Setup(mazeName,_width,_height,cellSize);
		}
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				cells[x,y].gameObject.SetActive(true);
				if (x == currX && y == currY){
					cells[x,y].location.gameObject.SetActive(true);
					// The animation name is the enum member's name, taken from ToString.
					cells[x,y].location.PlayNamedAnimation(dir.ToString());
				}
				else{
					cells[x,y].location.gameObject.SetActive(false);
				}
			}
		}
		MenuManager.PushMenuNextFrame(this);
	}

	#region Running
	protected override int InputFlags()
	{
		return (int)(
			InputFlag.SELECT
			| InputFlag.BACK
			| InputFlag.BACK_NO_KB
			| InputFlag.TAP
			);
	}

	#endregion

	#region Input
	public override void HandleInput(InputEvent inputEvent)
	{
        if (!Enabled)
        {
            return;
        }

		//Exit Menu
		if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB) || inputEvent.HasFlag(InputFlag.TAP) && !inputEvent.HasFlag(InputFlag.SELECT))
		{
			DialogManager.Instance.dialogTypewriter.ClearText(false);
			for(int i = 0; i < width; ++i)
			{
				for(int j = 0; j < height; ++j)
				{
					cells[i,j].gameObject.SetActive(false);
				}
			}
            base.StartCoroutine(this.PopNextFrame());
		}
	}
	IEnumerator PopNextFrame()
	{
		// The pop waits until the end of the current frame.
		yield return new WaitForEndOfFrame();
        MenuManager.PopMenuIf(this);
	}

	#endregion
	void Setup(string mazeName = "tunnel",int _width = 5, int _height = 5, int cellSize = 13)
	{
		//Setup for the maze
		width = _width;
		height = _height;
		mazeCell = Resources.Load("Menus/TunnelMazeCell") as GameObject;

		//Set the width/height of the objects.
		cells = new MazeMapCell[width,height];

		// Centres the grid by starting at -(count × cellSize)/2, cut to an integer. For 5 cells of
		// size 13, the start is -32.5 cut to -32, so the cells sit at -32, -19, -6, 7 and 20.
		Vector3 spawnLocation = new Vector3(-width * cellSize * 0.5f, -height * cellSize * 0.5f,0);
		spawnLocation.x = (int)spawnLocation.x;
		spawnLocation.y = (int)spawnLocation.y;
		for(int i = 0; i < width; i++)
		{
			for(int j = 0; j < height; j++)
			{
				cells[i,j] = ((GameObject)GameObject.Instantiate(mazeCell)).GetComponent<MazeMapCell>();
				cells[i,j].transform.parent = transform;
                cells[i, j].transform.localPosition = spawnLocation + new Vector3(i * cellSize, j * cellSize);
				
				// Flags are keyed like "$tunnel_2_3_EAST". A wall piece is shown when its flag is
				// false, and the exit is shown when the FINISH flag is true.
				cells[i,j].north.gameObject.SetActive(!((bool)Memory.Get("$" + mazeName + "_" + i + "_" + j + "_NORTH", Memory.UNDEFINED_STRING)));
				cells[i,j].south.gameObject.SetActive(!((bool)Memory.Get("$" + mazeName + "_" + i + "_" + j + "_SOUTH", Memory.UNDEFINED_STRING)));
				cells[i,j].east.gameObject.SetActive(!((bool)Memory.Get("$" + mazeName + "_" + i + "_" + j + "_EAST", Memory.UNDEFINED_STRING)));
				cells[i,j].west.gameObject.SetActive(!((bool)Memory.Get("$" + mazeName + "_" + i + "_" + j + "_WEST", Memory.UNDEFINED_STRING)));
				cells[i,j].exit.gameObject.SetActive((bool)Memory.Get("$" + mazeName + "_" + i + "_" + j + "_FINISH", Memory.UNDEFINED_STRING));
			}
		}
		setup = true;
	}
}
