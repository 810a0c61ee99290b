/*
 * Turns single-finger swipes into path steps: the touch start is snapped to whole world units, and
 * each time the finger crosses into another unit horizontally or vertically the game flags the
 * neighbouring tile in that direction as path. Input is ignored unless the game is running and not
 * finished.
 */
using System;
using UnityEngine;
using Core;
using Vector2 = UnityEngine.Vector2;

public class TouchInput : MonoBehaviour {

    Core.Game game;
    Vector2 start = new Vector2();
    Vector2 movement = new Vector2();

    float orthoZoomSpeed = 0.3f;
    float orthoSwipeSpeed = 0.05f;

    void Start() {
        game = Core.Game.GetInstance();
        Screen.orientation = ScreenOrientation.LandscapeLeft;

        if (SystemInfo.deviceType == DeviceType.Desktop) { 
            camera.orthographicSize = 5.25f;
        }
    }

    void Update() {
        if (game.Running && !game.Finished && Input.touchCount > 0) {
            if (Input.touchCount == 1) {

                if (Input.GetTouch(0).phase == TouchPhase.Began) {
                    start = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                    // Adding 0.5 then truncating rounds non-negative coordinates to the nearest
                    // unit, e.g. 2.6 becomes 3 and 2.4 becomes 2.
                    start.x = (int)(start.x + 0.5f);
                    start.y = (int)(start.y + 0.5f);
                } else if (Input.GetTouch(0).phase == TouchPhase.Moved) {
                    Vector2 end = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                    end.x = (int)(end.x + 0.5f);
                    end.y = (int)(end.y + 0.5f);

                    if (Math.Abs(start.x - end.x) >= 1) {
                        // horizontal swipe
                        int diffX = (int)(end.x - start.x);
                        // Only one neighbour is flagged per check however far the finger moved; a
                        // jump of three units still yields a single step.
                        Direction dir = diffX < 0 ? Direction.Left : Direction.Right;
                        game.FlagNeighbour(dir, TileFlag.Path);
                        // Resetting start to the current point makes the vertical check below see
                        // no difference, so at most one step is flagged per frame.
                        start = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                        start.x = (int)(start.x + 0.5f);
                        start.y = (int)(start.y + 0.5f);
                    } 

                    if (Math.Abs(start.y - end.y) >= 1) {
                        // vertical swipe
                        int diffY = (int)(end.y - start.y);
                        Direction dir = diffY < 0 ? Direction.Down : Direction.Up;
                        game.FlagNeighbour(dir, TileFlag.Path);
                        start = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                        start.x = (int)(start.x + 0.5f);
                        start.y = (int)(start.y + 0.5f);
                    }
                }
            }
        }
    }
}
