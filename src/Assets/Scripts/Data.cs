/*
 * Component that only exposes three sprite dictionaries keyed by integer.
 */
using System.Collections.Generic;
using UnityEngine;

public class Data : MonoBehaviour
{
    public Dictionary<int, Sprite> CurrentSprites;
    public Dictionary<int, Sprite> FloorSprites;
    public Dictionary<int, Sprite> MarkedSprites;
}
