/*
 * On each left mouse click, rebuilds a PathFinder over the grid cells the main camera currently
 * shows, turns the mouse position into a cell by flooring, and searches from the player's floored
 * cell to that cell. The path is logged step by step and drawn as white debug lines through the
 * cell centers. The static mouse helpers and GetXY do the conversions, and nothing carries over
 * between clicks except the last PathFinder.
 */
using Cinemachine;
using UnityEngine;

public class GridMovementTest : MonoBehaviour
{
    
    private PathFinder pathFinder;
    [SerializeField] private WorldMapHandler worldMapHandler;
    [SerializeField] private GameObject player;
    [SerializeField] private Camera _camera;


    void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        drawDebugGrid();
    }

    public Vector3 GetWorldPosition(int x, int y)
    {
        return new Vector3(x, y);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {

            // The two screen corners are projected at depth 1 and then floored, so a view spanning
            // x from -3.4 to 5.2 gives a grid from -4 to 5. Because a new PathFinder is built on
            // every click, the search area follows the camera.
            Vector3 bottomLeftOfScreen = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 1f));
            Vector3 topRightOfScreen = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight, 1f));

            Debug.Log("bottomLeftOfScreen = " + bottomLeftOfScreen);
            Debug.Log("topRightOfScreen = " + topRightOfScreen);
            Debug.Log(Mathf.FloorToInt(bottomLeftOfScreen.x) + " , " + Mathf.FloorToInt(bottomLeftOfScreen.y) + " , " + Mathf.FloorToInt(topRightOfScreen.x) + " , " + Mathf.FloorToInt(topRightOfScreen.y));
            pathFinder = new PathFinder(Mathf.FloorToInt(bottomLeftOfScreen.x), Mathf.FloorToInt(bottomLeftOfScreen.y), Mathf.FloorToInt(topRightOfScreen.x), Mathf.FloorToInt(topRightOfScreen.y));
            Vector3 mousePos = GetMouseWorldPosition();
            GetXY(mousePos, out int x, out int y);
            var path = pathFinder.FindPath(Mathf.FloorToInt(player.transform.position.x), Mathf.FloorToInt(player.transform.position.y), x, y);

            
            Debug.Log("path");
            Debug.Log(path);
            if(path != null)
            {
                Debug.Log("path.Count");
                Debug.Log(path.Count);
                // The loop stops one short of the end because each pass draws the segment from i
                // to i+1. The 0.5 offset moves each point from the cell's corner to its center,
                // and each line stays visible for 60 seconds.
                for (int i = 0; i < path.Count - 1; i++)
                {
                    Debug.Log(path[i].x + ", " + path[i].y + " -> " + path[i + 1].x + ", " + path[i + 1].y);
                    Debug.DrawLine(new Vector3(path[i].x, path[i].y) * 1f + Vector3.one * .5f, new Vector3(path[i + 1].x, path[i + 1].y) * 1f + Vector3.one * .5f, Color.white, 60f);
                }
            }


        }
    }

    /// <summary>
    /// This floors rather than truncates, so (2.7, -0.3) maps to cell (2, -1), where truncation
    /// would put -0.3 in cell 0.
    /// </summary>
    public void GetXY(Vector3 worldPosition, out int x, out int y)
    {
        x = Mathf.FloorToInt(worldPosition.x);
        y = Mathf.FloorToInt(worldPosition.y);
    }

    public static Vector3 GetMouseWorldPosition()
    {
        // z is cleared after projection so that the point lies on the 2D plane the grid uses.
        Vector3 vec = GetMouseWorldPositionWithZ(UnityEngine.InputSystem.Mouse.current.position.ReadValue(), Camera.main);
        vec.z = 0f;
        return vec;
    }

    public static Vector3 GetMouseWorldPositionWithZ(Vector3 screenPosition, Camera worldCamera)
    {
        return worldCamera.ScreenToWorldPoint(screenPosition);
    }

    private void drawDebugGrid()
    {
        Debug.Log("getting worldMap....");
    }

    void FixedUpdate()
    {

    }
}
