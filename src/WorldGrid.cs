// WorldGrid.cs
public sealed class WorldGrid
{
    // Singleton instance
    private static WorldGrid instance = null;

    // World dimensions
    private int width, height, xOffset, yOffset;

    // 2D grid array
    private int[,] gridArray;

    // Private constructor to prevent outside instantiation
    private WorldGrid()
    {
    }

    // Public property to access the instance
    public static WorldGrid Instance
    {
        get
        {
            if (instance == null)
            {
                // Created on first access; every later access returns this same instance.
                instance = new WorldGrid();
            }
            return instance;
        }
    }
}
