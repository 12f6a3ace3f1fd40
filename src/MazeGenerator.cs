/*
 * Builds a random perfect maze for the maze tag and stores it in Memory, where the tunnel scripts and
 * the maze map (MapMazeWidget) read it: "$<name>_<x>_<y>_<DIRECTION>" is true where the cell at x, y
 * (0, 0 at the bottom left, north is up: y + 1) has an open passage that way, and
 * "$<name>_<x>_<y>_FINISH" is true for the one finish cell. Every cell can be reached from every
 * other by exactly one path. The maze is carved from 0, 0 by a random depth-first walk, and the
 * finish is the cell farthest along the maze from 0, 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class MazeGenerator
{
    public enum MazeDirections { NORTH, SOUTH, EAST, WEST }

    public int cellSize = 10;               // Size of a cell on the maze map

    public void BuildMaze(int width, int height, string name)
    {
        bool[,,] open = new bool[width, height, 4];
        int[,] distance = new int[width, height];
        bool[,] visited = new bool[width, height];

        Stack<Vector2> path = new Stack<Vector2>();
        visited[0, 0] = true;
        path.Push(new Vector2(0, 0));
        int finishX = 0, finishY = 0;

        while (path.Count > 0)
        {
            Vector2 cell = path.Peek();
            int x = (int)cell.x, y = (int)cell.y;

            List<MazeDirections> ways = new List<MazeDirections>();
            foreach (MazeDirections dir in new[] { MazeDirections.NORTH, MazeDirections.SOUTH, MazeDirections.EAST, MazeDirections.WEST })
            {
                int nx = x + StepX(dir), ny = y + StepY(dir);
                if (nx >= 0 && nx < width && ny >= 0 && ny < height && !visited[nx, ny])
                {
                    ways.Add(dir);
                }
            }

            if (ways.Count == 0)
            {
                path.Pop();
                continue;
            }

            MazeDirections way = ways[(int)(UnityEngine.Random.value * 1000) % ways.Count];
            int toX = x + StepX(way), toY = y + StepY(way);
            open[x, y, (int)way] = true;
            open[toX, toY, (int)Opposite(way)] = true;
            visited[toX, toY] = true;
            distance[toX, toY] = distance[x, y] + 1;
            if (distance[toX, toY] > distance[finishX, finishY])
            {
                finishX = toX;
                finishY = toY;
            }
            path.Push(new Vector2(toX, toY));
        }

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                string cellKey = "$" + name + "_" + x + "_" + y + "_";
                foreach (MazeDirections dir in new[] { MazeDirections.NORTH, MazeDirections.SOUTH, MazeDirections.EAST, MazeDirections.WEST })
                {
                    Memory.Set(cellKey + dir.ToString(), open[x, y, (int)dir]);
                }
                Memory.Set(cellKey + "FINISH", x == finishX && y == finishY);
            }
        }
    }

    private static int StepX(MazeDirections dir)
    {
        return dir == MazeDirections.EAST ? 1 : dir == MazeDirections.WEST ? -1 : 0;
    }

    private static int StepY(MazeDirections dir)
    {
        return dir == MazeDirections.NORTH ? 1 : dir == MazeDirections.SOUTH ? -1 : 0;
    }

    private static MazeDirections Opposite(MazeDirections dir)
    {
        switch (dir)
        {
            case MazeDirections.NORTH: return MazeDirections.SOUTH;
            case MazeDirections.SOUTH: return MazeDirections.NORTH;
            case MazeDirections.EAST: return MazeDirections.WEST;
            default: return MazeDirections.EAST;
        }
    }
}
