using UnityEngine;
using UnityEngine.UI;

public partial class Tile
{
    /// <summary>
    /// Saves the neighbouring tile in each of the 8 directions. Index 0 is the top-left tile and indexes run along rows,
    /// so Up is Index - columns and Down is Index + columns; a neighbour that would wrap onto another row gets an index of -1.
    /// </summary>
    private void FindAdjacentTiles()
    {
        GridLayoutGroup grid = GameObject.FindGameObjectWithTag("Tile Grid")?.GetComponent<GridLayoutGroup>();
        if (!grid) return;

        int columns = grid.constraintCount;
        bool hasLeft = Index % columns != 0;
        bool hasRight = Index % columns != columns - 1;

        UpLeft = CreateAdjacentTile(TileID.UpLeft, hasLeft ? Index - columns - 1 : -1);
        Up = CreateAdjacentTile(TileID.Up, Index - columns);
        UpRight = CreateAdjacentTile(TileID.UpRight, hasRight ? Index - columns + 1 : -1);
        Left = CreateAdjacentTile(TileID.Left, hasLeft ? Index - 1 : -1);
        Right = CreateAdjacentTile(TileID.Right, hasRight ? Index + 1 : -1);
        DownLeft = CreateAdjacentTile(TileID.DownLeft, hasLeft ? Index + columns - 1 : -1);
        Down = CreateAdjacentTile(TileID.Down, Index + columns);
        DownRight = CreateAdjacentTile(TileID.DownRight, hasRight ? Index + columns + 1 : -1);
    }
}
