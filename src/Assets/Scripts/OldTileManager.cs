/*
 * Keeps the previous level's tiles and borders in two holder objects and, once MoveAllTiles is
 * called, slides them, the current Tiles and Border groups and the player left by a fixed step
 * each frame, while the way-start marker steps the other way. AddAllCurrentTiles must run first:
 * it empties the holders, moves the current tiles into them and looks up every object that Update
 * translates.
 */
using UnityEngine;

public class OldTileManager : MonoBehaviour {

	private const float movementSpeed = 0.5f;
	private GameObject borderParent;
	private float distanceToMove;
	private bool moving;
	private GameObject tileParent;
	private GameObject wayStart;
	private GameObject currentTileParent;
	private GameObject currentBorderParent;
	private GameObject player;

	// Use this for initialization
	void Start () {

		tileParent = new GameObject ();
		tileParent.name = "OldTiles";
		borderParent = new GameObject ();
		borderParent.name = "OldBorders";

		player = GameObject.Find ("Player");
	}

	// Update is called once per frame
	void Update () {
		if (moving) {
			tileParent.transform.Translate (new Vector3 (-movementSpeed, 0, 0));
			borderParent.transform.Translate (new Vector3 (-movementSpeed, 0, 0));
			wayStart.transform.Translate (new Vector3 (movementSpeed, 0, 0));

			currentTileParent.transform.Translate (new Vector3 (-movementSpeed, 0, 0));
			currentBorderParent.transform.Translate (new Vector3 (-movementSpeed, 0, 0));
			player.transform.Translate(new Vector3 (-movementSpeed, 0, 0));

			// Distance counts down in steps of movementSpeed, so the last step can overshoot: a
			// request of 1.2 runs three frames and moves 1.5 units in total.
			distanceToMove -= movementSpeed;

			if (distanceToMove <= 0) {
				moving = false;
			}
		}
	}

	public void AddAllCurrentTiles() {
		while (tileParent.transform.childCount > 0) {
			GameObject tile = tileParent.transform.GetChild (0).gameObject;
			// Detaching before Destroy is needed because Destroy only takes effect at the end of
			// the frame; without it childCount would not drop and this loop would never end.
			tile.transform.parent = null;
			Destroy(tile);
		}
		while (borderParent.transform.childCount > 0) {
			GameObject tile = borderParent.transform.GetChild (0).gameObject;
			tile.transform.parent = null;
			Destroy(tile);
		}
		// add all tiles to tileParent
		GameObject tiles = GameObject.Find ("Tiles").gameObject;
		while (tiles.transform.childCount > 0) {
			// Reparenting removes the child from Tiles, so childCount falls by one each pass and
			// the loop ends once Tiles is empty.
			tiles.transform.GetChild(0).transform.parent = tileParent.transform;
		}
		// add all borders to borderParent
		tiles = GameObject.Find ("Border").gameObject;
		while (tiles.transform.childCount > 0) {
			tiles.transform.GetChild(0).transform.parent = borderParent.transform;
		}
		// find startpos for way
		if (wayStart == null) {
			wayStart = GameObject.Find ("wayStart");
		}

		currentTileParent = GameObject.Find ("Tiles");
		currentBorderParent = GameObject.Find ("Border");
	}

	public void MoveAllTiles(float distanceX) {
		distanceToMove = distanceX;
		moving = true;
	}
}
